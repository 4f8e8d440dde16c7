using System;
using System.Runtime.InteropServices;

namespace belsatra.Models.Core
{
    /// <summary>
    /// Searches and enumerations. Each record is handed to the callback as a pointer: a
    /// WSD_PNP_INFOR for SearchWsdPrinter, a USB_PNP_INFOR for SearchUsbInfor and a DEVICE_INFOR
    /// for the Enum calls. habort is an EventCore event; a search ends when it is set.
    /// </summary>
    public static class DiscoveryCore
    {
        [DllImport("DiscoveryCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern bool SearchWsdPrinter(NativeInforCallback callback, IntPtr parameter, IntPtr habort);

        [DllImport("DiscoveryCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern bool SearchUsbInfor(NativeInforCallback callback, IntPtr parameter, IntPtr habort, bool showNotPresent);

        [DllImport("DiscoveryCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern bool EnumPrinterDevice(NativeInforCallback callback, IntPtr parameter);

        [DllImport("DiscoveryCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern bool EnumWSDPrintDevice(NativeInforCallback callback, IntPtr parameter);

        [DllImport("DiscoveryCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern bool EnumWSDPrintSystemDevice(NativeInforCallback callback, IntPtr parameter);

        [DllImport("DiscoveryCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern bool EnumDevice(string guid, NativeInforCallback callback, IntPtr parameter);

        [DllImport("DiscoveryCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern bool EnumScanner(NativeInforCallback callback, IntPtr parameter);

        /// <summary>
        /// Returns an id for UnRegisterNotifiaction.
        /// </summary>
        [DllImport("DiscoveryCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern int RegisterNotifiaction(IntPtr hwnd, uint msgid);

        [DllImport("DiscoveryCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void UnRegisterNotifiaction(int id);
    }
}
