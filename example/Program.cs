// MAUI has no platform on Linux, so this does the host's part: it opens the app's window, clicks
// Start as the platform delivers a click, waits for the run to end and prints what the page shows.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using VelmeRen;
using VelmeRen.Controls;
using VelmeRen.Stubs;

DispatcherProvider.SetCurrent(new ImmediateDispatcherProvider());

var app = MauiProgram.CreateMauiApp();
var window = (Window)app.Services.GetRequiredService<IApplication>().CreateWindow(null);
var layout = (Layout)((ContentPage)window.Page).Content;
var start = layout.OfType<Button>().Single();

((IButton)start).Clicked();
while (!start.IsEnabled)
{
    Thread.Sleep(100);
}

foreach (var view in layout)
{
    if (view is StepControl step)
    {
        Console.WriteLine($"[{(step.IsSuccess ? "done" : "    ")}] {step.Text}");
    }
    else if (view is Label { IsVisible: true, Text: not null } error)
    {
        Console.WriteLine($"       {error.Text}");
    }
}
