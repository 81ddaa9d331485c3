/*
 * Runs system_profiler SPUSBDataType and reports whether a device whose name contains "Bluetooth
 * HCI" is listed and, if so, which hub sits above it. The report is read as a tree by indentation:
 * a device header is a line ending in a colon, and its depth is the number of leading spaces or
 * tabs. Returns null only when the shell command fails; otherwise it returns an object whose flags
 * stay false when nothing matches.
 */
using VelmeRen.Models;

namespace VelmeRen.Utils
{
    public class USBInfoProvider
    {
        private const string VALVAVAN_DONGLE_NAME = "Bluetooth HCI";
        private readonly ShellCommandHelper _shellCommandHelper;

        public USBInfoProvider(ShellCommandHelper shellCommandHelper)
        {
            _shellCommandHelper = shellCommandHelper;
        }

        public MacUsbInformation? GetMacUsbInformation()
        {
            if (_shellCommandHelper.RunBashCommand("system_profiler SPUSBDataType", out var output) == 0)
            {
                return ParseUSBInformation(output);
            }

            return null;
        }

        private static MacUsbInformation? ParseUSBInformation(string output)
        {
            using StringReader reader = new StringReader(output);
            string line;
            string deviceName = null;
            // This stays 0 when no adapter is found. The hub scan below needs a level below it,
            // which no entry can have, so the hub fields are then left unset.
            int valvavanDongleIndentationLevel = 0;

            var result = new MacUsbInformation();
            List<(string Name, int IndentationLevel)> devices = new List<(string, int)>();

            // Stops at the first device whose name contains VALVAVAN_DONGLE_NAME, so the adapter
            // is always the last entry in devices when found.
            while ((line = reader.ReadLine()) != null)
            {
                if (IsDeviceName(line))
                {
                    // For example, a header "        Bluetooth HCI:" gives the name "Bluetooth
                    // HCI" at level 8.
                    deviceName = line.TrimEnd(':').Trim();
                    var indentationLevel = GetIndentationLevel(line);
                    devices.Add((deviceName, indentationLevel));

                    if (deviceName.Contains(VALVAVAN_DONGLE_NAME))
                    {
                        valvavanDongleIndentationLevel = indentationLevel;
                        result.IsValvavanDonglePluggedIn = true;
                        break;
                    }
                }
            }

            // The scan starts at Count - 2 to skip the adapter itself and walks back up the
            // report. The nearest earlier entry that is less indented, not at column 0 and not a
            // bus is taken as the hub. For example, with a bus at 4, "USB2.0 Hub" at 8 and the
            // adapter at 12, the hub is "USB2.0 Hub".
            for (int i = devices.Count - 2; i >= 0; i--)
            {
                var (name, indentationLevel) = devices[i];
                //connected using hub detection
                if (indentationLevel < valvavanDongleIndentationLevel && indentationLevel != 0 && !IsRootUsbBus(name))
                {
                    result.IsConnectedUsingUSBHub = true;
                    result.USBHubName = name;
                    break;
                }
            }

            return result;
        }

        private static bool IsDeviceName(string line)
        {
            // Device names end with a colon and have nothing after it
            int colonIndex = line.IndexOf(':');
            // "Speed: Up to 12 Mb/s" is rejected because text follows the colon. "Bluetooth HCI:"
            // is accepted.
            return colonIndex != -1 && string.IsNullOrEmpty(line.Substring(colonIndex + 1).Trim());
        }

        /// <summary>
        /// Spaces and tabs count one each, so depths are compared by the number of leading
        /// whitespace characters, not by visual width.
        /// </summary>
        private static int GetIndentationLevel(string line)
        {
            int level = 0;
            foreach (char ch in line)
            {
                if (ch == ' ' || ch == '\t')
                {
                    level++;
                }
                else
                {
                    break;
                }
            }
            return level;
        }
        
        private static bool IsRootUsbBus(string deviceName)
        {
            // Any name containing "Bus" (a case-sensitive match), such as "USB 3.1 Bus", counts as
            // a root bus and is never reported as a hub.
            return deviceName.Contains("Bus");
        }
    }
}
