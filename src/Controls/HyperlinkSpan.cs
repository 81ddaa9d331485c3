/*
 * A text span drawn as an underlined blue link that opens its Url through the MAUI Launcher when
 * tapped, which hands the address to the system's default handler. Url is read when the tap fires,
 * so a later binding update is the value used.
 */
using System;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace VelmeRen.Controls
{
    public class HyperlinkSpan : Span
    {
        public static readonly BindableProperty UrlProperty =
            BindableProperty.Create(nameof(Url), typeof(string), typeof(HyperlinkSpan), default(string));

        public string Url
        {
            get => (string)GetValue(UrlProperty);
            set => SetValue(UrlProperty, value);
        }

        public HyperlinkSpan()
        {
            TextDecorations = TextDecorations.Underline;
            TextColor = Microsoft.Maui.Graphics.Colors.Blue;

            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Microsoft.Maui.Controls.Command(async () =>
                {
                    // The string overload of OpenAsync is given whatever Url holds at that moment.
                    await Launcher.OpenAsync(Url);
                })
            });
        }
    }
}
