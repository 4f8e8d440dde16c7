using System;
using System.Runtime.InteropServices;
using System.Text;

namespace belsatra.Models.Core
{
    /// <summary>
    /// The print queues. EnumPrinter hands each PRINTER_INFOR to the callback as a pointer,
    /// EnumIppPrinter each IPP_PRINTER_INFOR; property points to a PRINTER_PROPERTY.
    /// </summary>
    public static class PrinterCore
    {
        /// <summary>
        /// Only printers on the driver driverName; an empty name gives every printer.
        /// </summary>
        [DllImport("PrinterCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern bool EnumPrinter(string driverName, NativeInforCallback callback, IntPtr parameter);

        [DllImport("PrinterCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern bool EnumIppPrinter(NativeInforCallback callback, IntPtr parameter);

        [DllImport("PrinterCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern bool GetPrinter(string printerName, IntPtr property);

        [DllImport("PrinterCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern bool SetPrinter(string printerName, IntPtr property);

        [DllImport("PrinterCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern bool ClearAllNoPrintJobs(string printerName);

        [DllImport("PrinterCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern bool RemovePrinter(string printerName);

        [DllImport("PrinterCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern bool RemoveWsdPrinter(string printerName);

        /// <summary>
        /// Returns 0 when the printer was added.
        /// </summary>
        [DllImport("PrinterCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern uint AddWsdPrinter(string globalIdentity);

        /// <summary>
        /// Returns 0 when the printer was added.
        /// </summary>
        [DllImport("PrinterCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern uint AddWsdDirectPrinter(string ip);

        /// <summary>
        /// Writes the port's global identity into buffer (at most size characters, terminated)
        /// and returns its length, or 0 when there is none.
        /// </summary>
        [DllImport("PrinterCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern int GetWsdPortGlobalIdentity(string portName, StringBuilder buffer, int size);
    }
}
