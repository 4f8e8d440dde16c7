/*
 * Implements IPrinter over the native PrinterCore calls, so no exception leaves it: each failure
 * is logged and becomes a failure value, false, 1 or string.Empty. Enumerations copy every native
 * record into a managed class before the caller's callback sees it. GetPrinter and SetPrinter pass
 * PRINTER_PROPERTY through unmanaged memory that is freed in finally.
 */
using belsatra.Models.Core;
using belsatra.Models.Interfaces;
using belsatra.Models.Interfaces.Types;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace belsatra.Models
{
    public class Printer : IPrinter
    {
        /// <summary>
        /// Runs a native call; an exception is logged and gives failed.
        /// </summary>
        private static T Call<T>(Func<T> call, T failed)
        {
            // Generic so every wrapper shares one try/catch; failed is what the caller gets back,
            // so each wrapper picks its own failure value.
            try
            {
                return call();
            }
            catch (Exception e)
            {
                CsharpLog.HLog.Error(e.StackTrace);
                return failed;
            }
        }

        /// <summary>
        /// Each entry is copied into a fresh PRINTER_INFOR before it reaches the callback, and the
        /// native enumerator is always told to continue.
        /// </summary>
        public bool EnumPrinter(string driverName, PrinterInforCallback _callInfor)
        {
            return Call(() => PrinterCore.EnumPrinter(driverName, (infor, parameter) =>
            {
                PRINTER_INFOR _infor = new PRINTER_INFOR();
                // This overload fills an existing object, which works because PRINTER_INFOR is a
                // class with sequential layout.
                Marshal.PtrToStructure(infor, _infor);
                _callInfor(_infor);
                return true;
            }, IntPtr.Zero), false);
        }

        public bool EnumIppPrinter(IppPrinterInforCallback _callInfor)
        {
            return Call(() => PrinterCore.EnumIppPrinter((infor, parameter) =>
            {
                IPP_PRINTER_INFOR _infor = new IPP_PRINTER_INFOR();
                Marshal.PtrToStructure(infor, _infor);
                // As in EnumPrinter, returning true lets the native enumeration go on, so every
                // IPP printer reaches _callInfor.
                _callInfor(_infor);
                return true;
            }, IntPtr.Zero), false);
        }

        /// <summary>
        /// property is copied back only when the call succeeds, as in Device.GetWsdPnpInfor1.
        /// </summary>
        public bool GetPrinter(string printerName, ref PRINTER_PROPERTY property)
        {
            bool ret = false;
            IntPtr ptr = IntPtr.Zero;
            try
            {
                // Marshal.SizeOf gives 1024 bytes for PRINTER_PROPERTY; a null property makes it
                // throw ArgumentNullException, which the catch turns into false.
                ptr = Marshal.AllocHGlobal(Marshal.SizeOf(property));
                // Copies the caller's values in first, so the native side starts from them;
                // fDeleteOld is false because fresh memory holds nothing to free.
                Marshal.StructureToPtr(property, ptr, false);
                ret = PrinterCore.GetPrinter(printerName, ptr);
                if (ret)
                {
                    // Fills the same object the caller passed, so the ref itself is never
                    // reassigned.
                    Marshal.PtrToStructure(ptr, property);
                }
            }
            catch (Exception e)
            {
                CsharpLog.HLog.Error(e.StackTrace);
            }
            finally
            {
                // ptr stays Zero when AllocHGlobal throws, so only memory that was actually
                // allocated is freed.
                if (!IntPtr.Zero.Equals(ptr))
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }
            return ret;
        }

        public bool SetPrinter(string printerName, PRINTER_PROPERTY property)
        {
            bool ret = false;
            IntPtr ptr = IntPtr.Zero;
            try
            {
                ptr = Marshal.AllocHGlobal(Marshal.SizeOf(property));
                Marshal.StructureToPtr(property, ptr, false);
                // Nothing is copied back; the property is input only here.
                ret = PrinterCore.SetPrinter(printerName, ptr);
            }
            catch (Exception e)
            {
                CsharpLog.HLog.Error(e.StackTrace);
            }
            finally
            {
                if (!IntPtr.Zero.Equals(ptr))
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }
            return ret;
        }

        public bool ClearAllNoPrintJobs(string printerName)
        {
            return Call(() => PrinterCore.ClearAllNoPrintJobs(printerName), false);
        }

        public bool RemovePrinter(string printerName)
        {
            return Call(() => PrinterCore.RemovePrinter(printerName), false);
        }

        public bool RemoveWsdPrinter(string printerName)
        {
            return Call(() => PrinterCore.RemoveWsdPrinter(printerName), false);
        }

        /// <summary>
        /// Returns 0 when the printer was added; a native call that throws gives 1, a failure.
        /// </summary>
        public uint AddWsdPrinter(string globalIdentity)
        {
            return Call(() => PrinterCore.AddWsdPrinter(globalIdentity), 1u);
        }

        public uint AddWsdDirectPrinter(string ip)
        {
            return Call(() => PrinterCore.AddWsdDirectPrinter(ip), 1u);
        }

        /// <summary>
        /// Returns string.Empty when the port has no global identity or the native call throws.
        /// </summary>
        public string GetWsdPortGlobalIdentity(string portName)
        {
            string uuid = string.Empty;
            try
            {
                // The capacity, 256, is passed as the limit the native side may write; a positive
                // return means the buffer now holds the identity.
                StringBuilder buffer = new StringBuilder(256);
                if (PrinterCore.GetWsdPortGlobalIdentity(portName, buffer, buffer.Capacity) > 0)
                {
                    uuid = buffer.ToString();
                }
            }
            catch (Exception e)
            {
                CsharpLog.HLog.Error(e.StackTrace);
            }
            return uuid;
        }
    }
}
