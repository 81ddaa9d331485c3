/*
 * Holds what the USB report parse found: whether the adapter is present and any hub between it and
 * the bus.
 */
namespace VelmeRen.Models
{
    public class MacUsbInformation
    {
        public bool IsValvavanDonglePluggedIn { get; set; }

        public bool IsConnectedUsingUSBHub { get; set; }

        public string USBHubName { get; set; }
    }
}
