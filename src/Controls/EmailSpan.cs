/*
 * A text span drawn as an underlined blue link that passes its Email value to EmailLauncher.Open
 * when tapped. The value is read when the tap fires, not when the span is built, so a binding that
 * sets Email later is what gets opened.
 */
using System;
using VelmeRen.Utils;
using Microsoft.Maui.Controls;

namespace VelmeRen.Controls
{
    public class EmailSpan : Span
    {
        public static readonly BindableProperty EmailProperty =
            BindableProperty.Create(nameof(Email), typeof(string), typeof(EmailSpan), default(string));

        public string Email
        {
            get => (string)GetValue(EmailProperty);
            set => SetValue(EmailProperty, value);
        }

        public EmailSpan()
        {
            TextDecorations = TextDecorations.Underline;
            TextColor = Microsoft.Maui.Graphics.Colors.Blue;

            // The tap recognizer is added in the constructor, so every instance is tappable
            // whether it was created in code or in XAML.
            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Microsoft.Maui.Controls.Command(async () =>
                {
                    await EmailLauncher.Open(Email);
                })
            });
        }
    }
}
