using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using VelmeRen.Stubs;
using VelmeRen.ViewModels;
using Xunit;

// The tests share the stand-ins' state and the machine's paths.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelmeRen.Tests
{
    /// <summary>
    /// Starts the app as the platform does and drives the stand-ins' state.
    /// </summary>
    public static class TestApp
    {
        public static readonly string State = Environment.GetEnvironmentVariable("STUBS_STATE") ?? "/tmp/macos-stubs";
        public static readonly string BrewPrefix = RuntimeInformation.ProcessArchitecture == Architecture.Arm64 ? "/opt/homebrew" : "/usr/local";

        [ModuleInitializer]
        internal static void SetDispatcher()
        {
            DispatcherProvider.SetCurrent(new ImmediateDispatcherProvider());
        }

        public static (MauiApp App, MainPage Page) Start()
        {
            var app = MauiProgram.CreateMauiApp();
            var window = (Window)app.Services.GetRequiredService<IApplication>().CreateWindow(null);
            return (app, (MainPage)window.Page);
        }

        /// <summary>
        /// A Mac with these USB devices, blueutil not installed and the NVRAM variable unset.
        /// </summary>
        public static void Reset(string usbTree)
        {
            if (Directory.Exists(State))
            {
                Directory.Delete(State, true);
            }
            if (Directory.Exists($"{BrewPrefix}/Cellar"))
            {
                Directory.Delete($"{BrewPrefix}/Cellar", true);
            }
            File.Delete($"{BrewPrefix}/bin/blueutil");
            Directory.CreateDirectory(State);
            File.WriteAllText($"{State}/usb.txt", usbTree);
        }

        /// <summary>
        /// Clicks Start and waits until the button is enabled again.
        /// </summary>
        public static MainViewModel Run(MainPage page)
        {
            var start = ((Layout)page.Content).OfType<Button>().Single();
            ((IButton)start).Clicked();
            for (var waited = 0; !start.IsEnabled; waited += 50)
            {
                Assert.True(waited < 60000, "the run did not end");
                Thread.Sleep(50);
            }
            return (MainViewModel)page.BindingContext;
        }
    }
}
