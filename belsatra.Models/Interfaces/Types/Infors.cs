/*
 * Managed mirrors of fixed-size native records exchanged through P/Invoke. They use sequential
 * layout, with Unicode strings inlined as fixed character arrays. They are declared as classes so
 * Marshal.PtrToStructure can fill an existing instance.
 */
using System.Runtime.InteropServices;

namespace belsatra.Models.Interfaces.Types
{
    // Records that the native libraries fill: UTF-16 strings of fixed length, in this order.

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class WSD_PNP_INFOR
    {
        /// <summary>
        /// SizeConst counts UTF-16 characters including the terminating null, so FriendlyName holds
        /// at most 255 characters and a longer string is cut when marshaled to native memory.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string FriendlyName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string Manufacturer;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string ModelName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string GlobalIdentity;
        /// <summary>
        /// The record is (256×3 + 128 + 512) × 2 = 2816 bytes; changing a size or the field order
        /// moves every later field and breaks how the native side reads it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string XAddrs;
    }

    /// <summary>
    /// Manufacturer, ModelName and GlobalIdentity only: (256 + 256 + 128) × 2 = 1280 bytes, the
    /// record that GetWsdPnpInfor1 exchanges.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class WSD_PNP_INFOR_1
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string Manufacturer;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string ModelName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string GlobalIdentity;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class USB_PNP_INFOR
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string InstanceId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string Parent;
        /// <summary>
        /// 128 characters here and in DEVICE_INFOR, the same as the buffer
        /// DeviceCore.GetContainerIdByDeviceInstanceFace reads into.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string ContainerId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceService;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class DEVICE_INFOR
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string Name;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string DevId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string InstanceId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string ContainerId;
        /// <summary>
        /// Children is the largest field, 2048 characters or 4096 bytes, so DEVICE_INFOR totals
        /// 3456 characters, 6912 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2048)]
        public string Children;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class PRINTER_INFOR
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string PrinterName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string PortName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string DevIdOrUUID;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class IPP_PRINTER_INFOR
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string PrinterName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string OriginalFriendlyName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Containerid;
    }

    /// <summary>
    /// Two 256-character fields, 1024 bytes, the amount Printer.GetPrinter and SetPrinter allocate
    /// through Marshal.SizeOf.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class PRINTER_PROPERTY
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string PortName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string DriverName;
    }
}
