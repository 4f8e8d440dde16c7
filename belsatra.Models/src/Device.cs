/*
 * Wraps native device, driver and discovery calls behind the IDevice interface and turns their raw
 * pointers into managed structures. The two Search methods run a blocking native search on a
 * worker thread while the caller waits on a ManualResetEvent for a limited time. If the wait runs
 * out, they signal a native abort event so the search can stop. Driver install and uninstall build
 * an .inf path from the OS bitness read once in the constructor. The Enum methods marshal each
 * native record into a DEVICE_INFOR and hand it to the caller's callback. Most methods log
 * exceptions and return a failure value instead of throwing.
 */
using belsatra.Models.Core;
using belsatra.Models.Interfaces;
using belsatra.Models.Interfaces.Types;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace belsatra.Models
{
    public class Device : IDevice
    {
        /// <summary>
        /// Read once at construction; it picks the x64 or x86 driver subfolder in
        /// InstallDeviceDriver and UnInstallDeviceDriver.
        /// </summary>
        private SystemOsBit systemOsBit;

        /// <summary>
        /// Internal, so instances are only created inside this assembly; each one queries the OS
        /// bitness and logs it.
        /// </summary>
        internal Device() {
            systemOsBit = DeviceCore.GetOsBit();
            CsharpLog.HLog.Info("os bit:" + systemOsBit.ToString());
        }

        public SystemOsBit OsBit
        {
            get { return systemOsBit; }
        }

        /// <summary>
        /// Returns false at once when either argument is null. Otherwise returns the native search
        /// result, or false if the search was still running when the wait ended.
        /// </summary>
        public bool SearchWsdPrinter(WsdCallback wsdcallback, ManualResetEvent to_end, int millisecondsTimeout)
        {
            if (wsdcallback == null || to_end == null)
                return false;

            bool hr = false;
            // The abort event is handed to the native search so the caller can cancel it from this
            // thread after a timeout.
            IntPtr _habort = EventCore.CreateEventX(IntPtr.Zero);
            // bEnd (worker finished) and bLeft (caller finished) are only changed under sync.
            // Whichever side takes the lock second sees the other's flag and closes the abort
            // event, so it is closed exactly once.
            bool bEnd = false;
            bool bLeft = false;
            object sync = new object();
            Thread w = null;

            try
            {
                // Clears any signal left from an earlier search so the wait below does not return
                // at once.
                to_end.Reset();
                w = new Thread(() =>
                {
                    // hr is written by the worker thread and read by the caller after it leaves.
                    hr = DiscoveryCore.SearchWsdPrinter((printer_json, parameter) =>
                    {
                        WSD_PNP_INFOR _wsdInfor = new WSD_PNP_INFOR();
                        // This PtrToStructure overload fills an existing object, copying the
                        // native record at printer_json into _wsdInfor before the caller sees it.
                        Marshal.PtrToStructure(printer_json, _wsdInfor);
                        return wsdcallback(_wsdInfor);
                    }, IntPtr.Zero, _habort);
                    // Once the caller has returned, to_end may be waited on by its next search, and
                    // the abort event is this worker's to close.
                    lock (sync)
                    {
                        bEnd = true;
                        if (bLeft)
                            EventCore.CloseEventX(_habort);
                        else
                            to_end.Set();
                    }
                }
                );
                w.Start();
                // Wakes when the worker sets to_end or when millisecondsTimeout passes, whichever
                // comes first.
                to_end.WaitOne(millisecondsTimeout);

                // On a timeout the native search is still running, so setting the abort event asks
                // it to stop; the caller does not wait for it.
                if (!bEnd)
                {
                    EventCore.SetEventX(_habort);
                }
            }
            catch(Exception e)
            {
                CsharpLog.HLog.Error(e.StackTrace);
            }
            finally
            {
                lock (sync)
                {
                    bLeft = true;
                    // If the worker was never created or is not running, nobody else will close
                    // the event, so the caller closes it here.
                    if (bEnd || w == null || !w.IsAlive)
                        EventCore.CloseEventX(_habort);
                }
            }
            return  hr;
        }

        /// <summary>
        /// Same worker, timeout and abort handshake as SearchWsdPrinter. ShowNotPresent is
        /// forwarded to the native USB search, and each USB_PNP_INFOR is passed to callback.
        /// </summary>
        public bool SearchUsbInformation(UsbCallback callback, ManualResetEvent to_end, int millisecondsTimeout,bool ShowNotPresent)
        {
            if (callback == null || to_end == null)
                return false;

            bool hr = false;
            IntPtr _habort = EventCore.CreateEventX(IntPtr.Zero);
            bool bEnd = false;
            bool bLeft = false;
            object sync = new object();
            Thread w = null;

            try
            {
                to_end.Reset();
                w = new Thread(() =>
                {
                    hr = DiscoveryCore.SearchUsbInfor((usbinfor, parameter) =>
                    {
                        USB_PNP_INFOR _usbInfor = new USB_PNP_INFOR();
                        Marshal.PtrToStructure(usbinfor, _usbInfor);
                        return callback(_usbInfor);
                    }, IntPtr.Zero, _habort, ShowNotPresent);
                    lock (sync)
                    {
                        bEnd = true;
                        if (bLeft)
                            EventCore.CloseEventX(_habort);
                        else
                            to_end.Set();
                    }
                }
                );
                w.Start();
                to_end.WaitOne(millisecondsTimeout);

                if (!bEnd)
                {
                    EventCore.SetEventX(_habort);
                }
            }
            catch (Exception e)
            {
                CsharpLog.HLog.Error(e.StackTrace);
            }
            finally
            {
                lock (sync)
                {
                    bLeft = true;
                    if (bEnd || w == null || !w.IsAlive)
                        EventCore.CloseEventX(_habort);
                }
            }
            return hr;
        }

        public bool InstallDeviceDriver(DeviceInformation deviceInf)
        {
            // A null deviceInf is not handled here; only empty or null folder and file names are
            // rejected.
            if (string.IsNullOrEmpty(deviceInf.InfFolder) || string.IsNullOrEmpty(deviceInf.InfName))
            {
                CsharpLog.HLog.Error("args is null.");
                return false;
            }
            StringBuilder builder = new StringBuilder(deviceInf.InfFolder);
            // Example: InfFolder "C:\drv", InfName "a.inf" on x64 gives "C:\drv\x64\a.inf". Any
            // other bitness value uses the x86 folder.
            if (systemOsBit == SystemOsBit.x64Bit)
            {
                builder.Append("\\x64\\");
            }
            else
            {
                builder.Append("\\x86\\");
            }
            builder.Append(deviceInf.InfName);
            string infPath = builder.ToString();
            // The native install is only attempted for a file that exists, so a wrong folder
            // layout ends here with false.
            if (!File.Exists(infPath))
            {
                CsharpLog.HLog.Error("file is not exist." + infPath);
                return false;
            }
            bool ret = false;
            CsharpLog.HLog.Info(infPath);
            try
            {
                // ret stays false if the native call throws.
                ret = DeviceCore.InstallDeviceDriver(infPath);
            }
            catch(Exception e)
            {
                CsharpLog.HLog.Error(e.StackTrace);
            }

            return ret;
        }

        /// <summary>
        /// Builds and checks the .inf path the same way as InstallDeviceDriver, then passes
        /// forceDel through to the native uninstall.
        /// </summary>
        public bool UnInstallDeviceDriver(DeviceInformation deviceInf, bool forceDel)
        {
            if (string.IsNullOrEmpty(deviceInf.InfFolder) || string.IsNullOrEmpty(deviceInf.InfName))
            {
                CsharpLog.HLog.Error("args is null.");
                return false;
            }
            StringBuilder builder = new StringBuilder(deviceInf.InfFolder);
            if (systemOsBit == SystemOsBit.x64Bit)
            {
                builder.Append("\\x64\\");
            }
            else
            {
                builder.Append("\\x86\\");
            }
            builder.Append(deviceInf.InfName);
            string infPath = builder.ToString();
            if (!File.Exists(infPath))
            {
                CsharpLog.HLog.Error("file is not exist." + infPath);
                return false;
            }
            bool ret = false;
            CsharpLog.HLog.Info(infPath);
            try
            {
                ret = DeviceCore.UnInstallDeviceDriver(infPath, forceDel);
            }
            catch (Exception e)
            {
                CsharpLog.HLog.Error(e.StackTrace);
            }

            return ret;
        }

        /// <summary>
        /// All three identifiers must be non-empty. RDE_FAILED is returned for bad arguments and
        /// for a native exception alike.
        /// </summary>
        public RDExit RemoveDevice(string vid,string pid,string address_interface)
        {
            if(string.IsNullOrEmpty(vid) || string.IsNullOrEmpty(pid) || string.IsNullOrEmpty(address_interface))
            {
                CsharpLog.HLog.Error("args is null.");
                return RDExit.RDE_FAILED;
            }

            RDExit ret = RDExit.RDE_FAILED;
            try
            {
                ret = DeviceCore.RemoveDevice(vid, pid, address_interface);
            }
            catch (Exception e)
            {
                CsharpLog.HLog.Error(e.StackTrace);
            }

            return ret;
        }
        /// <summary>
        /// Returns 0 when the native scan throws, which the caller cannot tell apart from a native
        /// result of 0.
        /// </summary>
        public uint ScanDevices()
        {
            uint scan_ret = 0;
            try
            {
                scan_ret = DeviceCore.ScanDevices(IntPtr.Zero);
            }
            catch(Exception e)
            {
                CsharpLog.HLog.Error(e.StackTrace);
            }
            return scan_ret;
        }

        /// <summary>
        /// Each native record is copied into a fresh DEVICE_INFOR and passed to _callInfor.
        /// Exceptions are logged and the result is false.
        /// </summary>
        public bool EnumPrinterDevice(DeviceInforCallback _callInfor)
        {
            bool lastRet = false;
            try
            {
                lastRet = DiscoveryCore.EnumPrinterDevice((infor, parameter) =>
                {
                    DEVICE_INFOR _infor = new DEVICE_INFOR();
                    Marshal.PtrToStructure(infor, _infor);
                    _callInfor(_infor);
                    // The native enumerator gets true for every record; whatever _callInfor
                    // returns is not consulted.
                    return true;
                }, IntPtr.Zero);
            }
            catch(Exception e)
            {
                CsharpLog.HLog.Error(e.StackTrace);
            }
            return lastRet;
        }

        /// <summary>
        /// Same per-record marshalling as EnumPrinterDevice, over the native WSD print device
        /// enumeration.
        /// </summary>
        public bool EnumWSDPrintDevice(DeviceInforCallback _callInfor)
        {
            bool lastRet = false;
            try
            {
                lastRet = DiscoveryCore.EnumWSDPrintDevice((infor, parameter) =>
                {
                    DEVICE_INFOR _infor = new DEVICE_INFOR();
                    Marshal.PtrToStructure(infor, _infor);
                    _callInfor(_infor);
                    return true;
                }, IntPtr.Zero);
            }
            catch (Exception e)
            {
                CsharpLog.HLog.Error(e.StackTrace);
            }
            return lastRet;
        }
        /// <summary>
        /// Same per-record marshalling as EnumPrinterDevice, over the native WSD print system
        /// device enumeration.
        /// </summary>
        public bool EnumWSDPrintSystemDevice(DeviceInforCallback _callInfor)
        {
            bool lastRet = false;
            try
            {
                lastRet = DiscoveryCore.EnumWSDPrintSystemDevice((infor, parameter) =>
                {
                    DEVICE_INFOR _infor = new DEVICE_INFOR();
                    Marshal.PtrToStructure(infor, _infor);
                    _callInfor(_infor);
                    return true;
                }, IntPtr.Zero);
            }
            catch (Exception e)
            {
                CsharpLog.HLog.Error(e.StackTrace);
            }
            return lastRet;
        }
        /// <summary>
        /// guid is passed unchecked to the native enumerator and selects which devices are listed.
        /// </summary>
        public bool EnumDevice(string guid, DeviceInforCallback _callInfor)
        {
            bool lastRet = false;
            try
            {
                lastRet = DiscoveryCore.EnumDevice(guid ,(infor, parameter) =>
                {
                    DEVICE_INFOR _infor = new DEVICE_INFOR();
                    Marshal.PtrToStructure(infor, _infor);
                    _callInfor(_infor);
                    return true;
                }, IntPtr.Zero);
            }
            catch (Exception e)
            {
                CsharpLog.HLog.Error(e.StackTrace);
            }
            return lastRet;
        }
        /// <summary>
        /// Same per-record marshalling as EnumPrinterDevice, over the native scanner enumeration.
        /// </summary>
        public bool EnumScanner(DeviceInforCallback _callInfor)
        {
            bool lastRet = false;
            try
            {
                lastRet = DiscoveryCore.EnumScanner((infor, parameter) =>
                {
                    DEVICE_INFOR _infor = new DEVICE_INFOR();
                    Marshal.PtrToStructure(infor, _infor);
                    _callInfor(_infor);
                    return true;
                }, IntPtr.Zero);
            }
            catch (Exception e)
            {
                CsharpLog.HLog.Error(e.StackTrace);
            }
            return lastRet;
        }

        /// <summary>
        /// Registers hwnd to receive msgid on USB changes. The returned id is what
        /// UnRegisterUsbNotify needs, and exceptions are not caught here.
        /// </summary>
        public int RegisterUsbNotify(IntPtr hwnd, uint msgid)
        {
            return DiscoveryCore.RegisterNotifiaction(hwnd, msgid);
        }

        public void UnRegisterUsbNotify(int id)
        {
            DiscoveryCore.UnRegisterNotifiaction(id);
        }

        /// <summary>
        /// Unlike RemoveDevice, native exceptions are not caught here.
        /// </summary>
        public RDExit RemoveDeviceByDeviceId(string id)
        {
            if(string.IsNullOrEmpty(id))
            {
                return RDExit.RDE_FAILED;
            }
            return DeviceCore.RemoveDeviceUseDeviceId(id);
        }

        /// <summary>
        /// Copies infor into an unmanaged block of its marshalled size, lets the native call fill
        /// it, and copies it back only when the call succeeds. On failure infor keeps its input
        /// values.
        /// </summary>
        public bool GetWsdPnpInfor1(string printerIp, ref WSD_PNP_INFOR_1 infor)
        {
            bool ret = false;
            IntPtr ptr = IntPtr.Zero;
            try
            {
                ptr = Marshal.AllocHGlobal(Marshal.SizeOf(infor));
                Marshal.StructureToPtr(infor, ptr, false);
                ret = DeviceCore.GetWsdPnpInfor1(printerIp, ptr);
                if(ret)
                {
                    Marshal.PtrToStructure(ptr, infor);
                }
            }
            catch(Exception e)
            {
                CsharpLog.HLog.Error(e.StackTrace);
            }
            finally
            {
                if (!IntPtr.Zero.Equals(ptr))
                {
                    // The block is freed on every path, including when the native call throws.
                    Marshal.FreeHGlobal(ptr);
                }
            }
            return ret;
        }
        /// <summary>
        /// Returns an empty string when the native lookup throws; the failure is logged at Debug
        /// level.
        /// </summary>
        public string GetContainerIdByDeviceInstanceFace(string DeviceInstanceFace)
        {
            string containerId = string.Empty;
            try
            {
                containerId = DeviceCore.GetContainerIdByDeviceInstanceFace(DeviceInstanceFace);
            }
            catch(Exception ex)
            {
                CsharpLog.HLog.Debug("GetContainerIdByDeviceInstanceFace failure"+ex);
            }
            return containerId;
        }
    }
}
