/*
 * End-to-end runs through the real page and view model against a prepared machine state: a clean
 * run that must finish every step, the adapter check's three failures, and the brew permission
 * repair. Each test resets that state before starting a fresh app.
 */
using System.Diagnostics;
using VelmeRen.ViewModels;
using Xunit;

namespace VelmeRen.Tests
{
    public class SetupRunTests
    {
        /// <summary>
        /// Indentation sets nesting: here the adapter sits at the hub's depth, straight on the bus,
        /// while in BehindHub it is indented under the hub.
        /// </summary>
        private const string StraightIn = "    USB 3.1 Bus:\n        USB2.0 Hub:\n            USB Keyboard:\n        Valvavan Bluetooth HCI:\n";
        private const string BehindHub = "    USB 3.1 Bus:\n        USB2.0 Hub:\n            USB Keyboard:\n            Valvavan Bluetooth HCI:\n";

        [Fact]
        public void App_OpensMainPageWithItsViewModel()
        {
            var (_, page) = TestApp.Start();

            Assert.IsType<MainViewModel>(page.BindingContext);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(4000)]
        public void Run_FromCleanState_DoesEveryStep(int devicesAfterAdapter)
        {
            // 4000 more devices make system_profiler print more than a pipe holds.
            TestApp.Reset(StraightIn + string.Concat(Enumerable.Repeat("        USB Mouse:\n", devicesAfterAdapter)));
            var (_, page) = TestApp.Start();

            var viewModel = TestApp.Run(page);

            Assert.All(Steps(viewModel), step => Assert.True(step.IsSuccess));
            Assert.Null(viewModel.ErrorMessage);
            // The machine state must show the NVRAM write, the installed tool, and power switched
            // back on by the final -p 1.
            Assert.Equal("always", File.ReadAllText($"{TestApp.State}/nvram/bluetoothHostControllerSwitchBehavior"));
            Assert.True(File.Exists($"{TestApp.BrewPrefix}/bin/blueutil"));
            Assert.Equal("1", File.ReadAllText($"{TestApp.State}/bluetooth-power").Trim());
        }

        /// <summary>
        /// An empty tree has no adapter, and BehindHub gives the hub-name message. The third case
        /// keeps the adapter plugged in but makes the USB tree unreadable.
        /// </summary>
        [Theory]
        [InlineData("", "was not found", null)]
        [InlineData(BehindHub, "\"USB2.0 Hub\"", null)]
        [InlineData(StraightIn, "Could not read the USB devices", "/usr/bin:/bin")]
        public void CheckAdapter_Fails_AndLeavesLaterStepsUntouched(string usbTree, string message, string path)
        {
            TestApp.Reset(usbTree);
            var (_, page) = TestApp.Start();
            var oldPath = Environment.GetEnvironmentVariable("PATH");
            MainViewModel viewModel;
            try
            {
                // Without /usr/sbin on its PATH, bash can't find system_profiler.
                Environment.SetEnvironmentVariable("PATH", path ?? oldPath);
                viewModel = TestApp.Run(page);
            }
            finally
            {
                // PATH is restored even if the run throws, because later tests need the machine's
                // tools.
                Environment.SetEnvironmentVariable("PATH", oldPath);
            }

            Assert.True(viewModel.CheckAdapterStep.IsError);
            Assert.Contains(message, viewModel.ErrorMessage);
            // Skip(1) drops CheckAdapterStep, and the remaining steps must still be in their reset
            // state because the run broke at the first step.
            Assert.All(Steps(viewModel).Skip(1), step => Assert.False(step.InProgress || step.IsSuccess || step.IsError));
        }

        [Fact]
        public void InstallBlueutil_RepairsBrewPermissionsAsAdmin()
        {
            TestApp.Reset(StraightIn);
            Directory.CreateDirectory($"{TestApp.BrewPrefix}/Cellar");
            // With the Cellar owned by nobody, success here requires the repair commands to run
            // before the retried install.
            Process.Start("chown", $"nobody {TestApp.BrewPrefix}/Cellar").WaitForExit();
            var (_, page) = TestApp.Start();

            var viewModel = TestApp.Run(page);

            Assert.True(viewModel.InstallBlueutilStep.IsSuccess, viewModel.ErrorMessage);
            Assert.True(Directory.Exists($"{TestApp.BrewPrefix}/Cellar/blueutil/2.9.1"));
        }

        /// <summary>
        /// The order matches the view model's run, which the Skip(1) above depends on.
        /// </summary>
        private static IEnumerable<Models.StepModel> Steps(MainViewModel viewModel)
        {
            return new[] { viewModel.CheckAdapterStep, viewModel.InstallBlueutilStep, viewModel.SwitchControllerStep, viewModel.RestartBluetoothStep };
        }
    }
}
