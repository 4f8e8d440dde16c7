using System;
using System.Runtime.InteropServices;

namespace belsatra.Models.Core
{
    /// <summary>
    /// The printer's own HIoT interface, through a handle from OpenHLM or OpenHLMForIpp. The Get
    /// calls that take buffer and len write UTF-16 JSON into buffer (len characters at most), set
    /// len to the number of characters written and return that number; 0 or less is a failure.
    /// </summary>
    public static class HiotCore
    {
        /// <summary>
        /// The channel of SetConnectChannel; no caller names a value yet.
        /// </summary>
        public enum PhysicalConnectCH
        {
        }

        /// <summary>
        /// The protocol of SetConnectChannel; no caller names a value yet.
        /// </summary>
        public enum ConnectProtocol
        {
        }

        /// <summary>
        /// Opens the printer printerName; driverNames holds driverCount names (or is null).
        /// Returns IntPtr.Zero when it cannot be opened.
        /// </summary>
        [DllImport("HiotCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern IntPtr OpenHLM(string printerName, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] driverNames, int driverCount);

        [DllImport("HiotCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern IntPtr OpenHLMForIpp(string printerName, string deviceName, string ip);

        [DllImport("HiotCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void CloseHLM(ref IntPtr hprinter);

        [DllImport("HiotCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern int GetPrinterStatus(IntPtr hprinter, IntPtr buffer, ref int len);

        [DllImport("HiotCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern int GetFirmwareVersion(IntPtr hprinter, IntPtr buffer, ref int len);

        [DllImport("HiotCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern int GetMacAddress(IntPtr hprinter, IntPtr buffer, ref int len);

        [DllImport("HiotCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern int GetSerialNumber(IntPtr hprinter, IntPtr buffer, ref int len);

        /// <summary>
        /// Writes {"Ip": ..., "Type": ...}. The only caller passes false for flag.
        /// </summary>
        [DllImport("HiotCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern int GetPrinterIp(IntPtr hprinter, IntPtr buffer, ref int len, bool flag);

        [DllImport("HiotCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern int GetEthernet(IntPtr hprinter, IntPtr buffer, ref int len);

        [DllImport("HiotCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern int GetWifiSta(IntPtr hprinter, IntPtr buffer, ref int len);

        [DllImport("HiotCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern int UsbConnectToAp(IntPtr hprinter, string ssid, string password);

        [DllImport("HiotCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern int SetWifiSta(IntPtr hprinter, string ssid, string password);

        [DllImport("HiotCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern int ResetWifiSta(IntPtr hprinter);

        [DllImport("HiotCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern int SetPhysicalConnect(IntPtr hprinter, int channel, bool on);

        [DllImport("HiotCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern int GetPhysicalConnectStatus(IntPtr hprinter, int channel, ref int is_on);

        [DllImport("HiotCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern int SetNetworkConnect(IntPtr hprinter, int channel, bool on);

        [DllImport("HiotCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern int GetNetworkConnectStatus(IntPtr hprinter, int channel, ref int is_on);

        [DllImport("HiotCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern int SetEthernet(IntPtr hprinter, int ip_mode, string ip_address, string ip_mask, string ip_gateway, int dns_mode, string dns_primary, string dns_standby);

        [DllImport("HiotCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern int ResetEthernet(IntPtr hprinter);

        [DllImport("HiotCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern int PrintReport(IntPtr hprinter);
    }
}
