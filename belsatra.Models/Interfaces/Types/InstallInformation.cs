using System.Collections.Generic;

namespace belsatra.Models.Interfaces.Types
{
    /// <summary>
    /// One supported printer model, read from the device config, and the identity of the device
    /// being installed.
    /// </summary>
    public class InstallInformation
    {
        public string ModelName { get; set; }

        public string Manufacturer { get; set; }

        public string DeviceName { get; set; }

        public string Icon { get; set; }

        public List<DeviceInformation> Devices { get; set; }

        public bool USBConfigWireless { get; set; }

        public bool NeedPrintHeadAdjust { get; set; }

        public IpAddressSuport IpAddress { get; set; }

        public PrinterReportSuport PrinterReport { get; set; }

        public string InstanceId { get; set; }

        public string ContainerId { get; set; }

        public string GlobalIdentity { get; set; }

        public string Ip { get; set; }

        public bool IsWsdDirect { get; set; }

        public string PrinterName { get; set; }

        public string SerialNumber { get; set; }
    }

    /// <summary>
    /// A driver package: InfName inside the x64 or x86 subfolder of InfFolder.
    /// </summary>
    public class DeviceInformation
    {
        public string InfFolder { get; set; }

        public string InfName { get; set; }
    }

    /// <summary>
    /// Whether the printer reports its IP address over USB, from firmware SuportVer on.
    /// </summary>
    public class IpAddressSuport
    {
        public bool IsSuport { get; set; }

        public string SuportVer { get; set; }
    }

    /// <summary>
    /// Whether the printer prints its information page, from firmware SuportVer on.
    /// </summary>
    public class PrinterReportSuport
    {
        public bool IsSuport { get; set; }

        public string SuportVer { get; set; }
    }
}
