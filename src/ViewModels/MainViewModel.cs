/*
 * Runs a four-step Bluetooth adapter setup on a Mac: check the USB tree, make sure blueutil is
 * installed through Homebrew, set the NVRAM switch behaviour to always, then cycle Bluetooth
 * power. RunAsync resets every step and runs each step's work off the UI thread in order. It stops
 * at the first message a step returns and puts that message in ErrorMessage. All system access
 * goes through the injected helpers.
 */
using System.ComponentModel;
using System.Windows.Input;
using VelmeRen.Models;
using VelmeRen.Utils;

namespace VelmeRen.ViewModels
{
    /// <summary>
    /// Runs the setup steps in order and stops at the first one that fails.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        private const string SWITCH_BEHAVIOR_VARIABLE = "bluetoothHostControllerSwitchBehavior";
        private readonly ShellCommandHelper _shellCommandHelper;
        private readonly USBInfoProvider _usbInfoProvider;

        public MainViewModel(ShellCommandHelper shellCommandHelper, USBInfoProvider usbInfoProvider)
        {
            _shellCommandHelper = shellCommandHelper;
            _usbInfoProvider = usbInfoProvider;
            StartCommand = new Command(async () => await RunAsync());
        }

        public StepModel CheckAdapterStep { get; } = new StepModel();

        public StepModel InstallBlueutilStep { get; } = new StepModel();

        public StepModel SwitchControllerStep { get; } = new StepModel();

        public StepModel RestartBluetoothStep { get; } = new StepModel();

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        private string _errorMessage;
        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        public ICommand StartCommand { get; }

        private async Task RunAsync()
        {
            IsBusy = true;
            ErrorMessage = null;

            // Each step's work returns null on success, else the message to show.
            var steps = new (StepModel Step, Func<string> Work)[]
            {
                (CheckAdapterStep, CheckAdapter),
                (InstallBlueutilStep, InstallBlueutil),
                (SwitchControllerStep, SwitchController),
                (RestartBluetoothStep, RestartBluetooth)
            };

            // All steps are reset before any step runs, so the steps after a failure show their
            // reset state rather than the results of an earlier run.
            foreach (var (step, _) in steps)
            {
                step.ResetStateToDefault();
            }

            foreach (var (step, work) in steps)
            {
                step.InProgress = true;

                string error;
                try
                {
                    // The tools block, so they run off the UI thread.
                    error = await Task.Run(work);
                }
                catch (Exception e)
                {
                    // A thrown exception counts as a failure message, so the run still stops and
                    // IsBusy is still cleared.
                    error = e.Message;
                }

                step.InProgress = false;
                if (error != null)
                {
                    step.IsError = true;
                    ErrorMessage = error;
                    break;
                }

                step.IsSuccess = true;
            }

            IsBusy = false;
        }

        private string CheckAdapter()
        {
            // Null means the USB tree could not be read, which is reported apart from a missing
            // adapter.
            var usbInformation = _usbInfoProvider.GetMacUsbInformation();
            if (usbInformation == null)
            {
                return "Could not read the USB devices of this Mac.";
            }

            if (!usbInformation.IsValvavanDonglePluggedIn)
            {
                return "The Valvavan adapter was not found. Plug it into the Mac and press Start again.";
            }

            if (usbInformation.IsConnectedUsingUSBHub)
            {
                return $"The adapter is plugged in through the hub \"{usbInformation.USBHubName}\". Plug it straight into the Mac and press Start again.";
            }

            return null;
        }

        private string InstallBlueutil()
        {
            try
            {
                // A zero exit from the version listing counts as already installed and skips the
                // install. Otherwise install runs, and its output is kept for the repair below.
                if (_shellCommandHelper.RunBrewCommand("list --versions blueutil", out _) == 0
                    || _shellCommandHelper.RunBrewCommand("install blueutil", out var output) == 0)
                {
                    return null;
                }

                // brew names the commands that make its folders writable again.
                var fixCommands = new[]
                {
                    _shellCommandHelper.ExtractFullSudoChownCommand(output),
                    _shellCommandHelper.ExtractFullChownCheckCommand(output)
                }.Where(command => command != null).ToList();

                // When brew's output holds no repair command, that output itself becomes the
                // step's error.
                if (fixCommands.Count == 0)
                {
                    return output;
                }

                foreach (var command in fixCommands)
                {
                    // The admin shell runs as root, where whoami would name root, not the user.
                    var line = command.Replace("$(whoami)", Environment.UserName);
                    if (line.StartsWith("sudo "))
                    {
                        // For example, "sudo chown -R $(whoami) /usr/local/Cellar" is run as
                        // "chown -R <user> /usr/local/Cellar".
                        line = line.Substring("sudo ".Length);
                    }

                    _shellCommandHelper.RunBashCommandAsAdmin("-c", line);
                }

                // There is only one retry, and its exit code decides the step.
                return _shellCommandHelper.RunBrewCommand("install blueutil", out output) == 0 ? null : output;
            }
            catch (Win32Exception)
            {
                // Any Win32Exception from the helper calls in this method is reported as Homebrew
                // being absent.
                return "Homebrew is needed to install blueutil. Install it from https://brew.sh and press Start again.";
            }
        }

        private string SwitchController()
        {
            // Checking first means there is no password prompt when the variable already holds
            // always.
            if (IsSwitchBehaviorAlways())
            {
                return null;
            }

            // macOS asks for an admin password here.
            if (_shellCommandHelper.RunCustomCommandAsAdmin("/usr/sbin/nvram", $"{SWITCH_BEHAVIOR_VARIABLE}=always") != 0)
            {
                return "Bluetooth could not be switched to the adapter: administrator rights were not granted.";
            }

            // Reading the variable back confirms the write took effect, because a zero status
            // alone is not taken as proof.
            return IsSwitchBehaviorAlways() ? null : "Bluetooth could not be switched to the adapter: NVRAM was not changed.";
        }

        private bool IsSwitchBehaviorAlways()
        {
            // Both conditions are needed: a zero exit, and output that contains always anywhere as
            // a substring.
            return _shellCommandHelper.RunNvramCommand(SWITCH_BEHAVIOR_VARIABLE, out var output) == 0 && output.Contains("always");
        }

        private string RestartBluetooth()
        {
            // Power goes off, then on, and the first failing command ends the step. For example,
            // if "-p 0" fails, "-p 1" is never sent and the message is "blueutil -p 0 failed. "
            // followed by blueutil's output.
            foreach (var command in new[] { "-p 0", "-p 1" })
            {
                if (_shellCommandHelper.RunBlueutilCommand(command, out var output) != 0)
                {
                    return $"blueutil {command} failed. {output}";
                }
            }

            return null;
        }
    }
}
