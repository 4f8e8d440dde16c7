/*
 * Static wrappers over the HiotCore native printer API. Each call takes a printer handle that
 * HiotInit opens and HiotEnd releases. Read calls share one pattern: allocate a UTF-16 buffer of
 * maxlen characters, let the native side fill it, take the returned character count, then decode
 * and, for most of them, deserialize the JSON with Newtonsoft into small nested classes. Write
 * calls forward their arguments and return the native integer code, logging it. Native exceptions
 * are caught everywhere and give -1, null or an empty string. CheckConnectStatus combines two
 * network status queries into one three-way result.
 */
using belsatra.Models.Core;
using belsatra.Models.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security;
using System.Text;

namespace belsatra.Models
{
    [SecurityCritical]
    public class HIoTManager
    {
        /// <summary>
        /// Parsed printer status. The properties default to empty strings, so keys missing from the
        /// JSON read as "" rather than null.
        /// </summary>
        public class StatusJson
        {
            /// <summary>
            /// Two instances are equal when all five strings match ordinally; null or any other
            /// type gives false.
            /// </summary>
            public override bool Equals(object obj)
            {
                StatusJson other = obj as StatusJson;
                return  other != null && this.State == other.State &&
                        this.SubState == other.SubState &&
                        this.InfoAlerts == other.InfoAlerts &&
                        this.WarningAlerts == other.WarningAlerts &&
                        this.ErrorAlerts == other.ErrorAlerts ;
            }
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            public string State { get; set; } = string.Empty;
             public string SubState { get; set; } = string.Empty;
             public string InfoAlerts { get; set; } = string.Empty;
             public string WarningAlerts { get; set; } = string.Empty;
             public string ErrorAlerts { get; set; } = string.Empty;
        }
        /// <summary>
        /// Pairs the native return code (Item1) with the parsed value (Item2), so callers can see
        /// why a value is missing.
        /// </summary>
        public class TupleClass<T>
        {
            public int Item1;
            public T Item2;

            public TupleClass(int it1, T it2)
            {
                Item1 = it1;
                Item2 = it2;
            }
        } 
        /// <summary>
        /// Newtonsoft fills Version from the JSON key of the same name, matched case-insensitively
        /// by default. A missing key leaves it null.
        /// </summary>
        public class FirmwareVersionJson
        {
            public string Version { get; set; }
        }
         public class MacAddressJson
        {
            public string MacAddress { get; set; }
        }


        #region HIoT
        /// <summary>
        /// printerName and the list of accepted driver names go to OpenHLM together with their
        /// count. Returns IntPtr.Zero when OpenHLM throws. A non-zero handle has to be released
        /// with HiotEnd.
        /// </summary>
        public static IntPtr HiotInit(string printerName)
        {
            IntPtr hprinter = IntPtr.Zero;

            try
            {
                string[] driverNames = new string[] {
                    "Mi Wireless All-in-One Inkjet Printer",
                    "Mi Wireless All-in-one Inkjet Printer",
                    "Mi Wireless All-In-One Inkjet Printer",
                    "Weltetro Ink T200 Printer",
                    "Bratelix Inkjet Printer"};
                hprinter = HiotCore.OpenHLM(printerName, driverNames, driverNames.Length);
            }
            catch (Exception ex)
            {
                CsharpLog.HLog.Debug("HiotInit failure" + ex);
            }
            return hprinter;
        }
        /// <summary>
        /// Returns 0 when CloseHLM returns normally and -1 when it throws.
        /// </summary>
        public static int HiotEnd(IntPtr hprinter)
        {
            try
            {
                // ref points at this method's copy of the handle, so the caller's variable keeps
                // its old value after the close.
                HiotCore.CloseHLM(ref hprinter);
                return 0;
            }
            catch (Exception ex)
            {
                CsharpLog.HLog.Debug("CloseHLM failure" + ex);
                return -1;
            }
        }

        /// <summary>
        /// On success Item1 is the native character count and Item2 the parsed status. On a native
        /// failure Item1 holds the native code and Item2 is null; if an exception occurs, Item2 is
        /// null too.
        /// </summary>
        public static TupleClass<StatusJson> GetPrinterStatusInfo(IntPtr printerPtr)
        {
            int ret = -1;
            StatusJson info = null;
            IntPtr ptr = IntPtr.Zero;
            try
            {
                int maxlen = 512;
                // 512 UTF-16 characters need 1024 bytes.
                ptr = Marshal.AllocHGlobal(maxlen * 2);
                ret = HiotCore.GetPrinterStatus(printerPtr, ptr, ref maxlen);
                if (ret > 0)
                {
                    // ret counts characters, two bytes each: for ret = 40, 80 bytes are copied and
                    // decoded as UTF-16.
                    Byte[] _json_bytes = new Byte[ret * 2];
                    Marshal.Copy(ptr, _json_bytes, 0, ret * 2);
                    string json = System.Text.Encoding.Unicode.GetString(_json_bytes);

                    // An empty decoded string skips deserialization and leaves info null.
                    if(!string.IsNullOrEmpty(json))
                    { 
                        info = Newtonsoft.Json.JsonConvert.DeserializeObject<StatusJson>(json);
                    }
                }
                else
                {
                    CsharpLog.HLog.Debug(string.Format("GetPrinterStatus failure! ret:{0}",ret));
                }
            }
            catch (Exception ex)
            {
                CsharpLog.HLog.Debug("GetPrinterStatusInfo failure:" + ex);
            }
            finally
            {
                if (IntPtr.Zero != ptr)
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }
            return new TupleClass<StatusJson>(ret, info);
        }

        /// <summary>
        /// Same buffer pattern with 256 characters (512 bytes). Item2 stays empty on failure and
        /// can be null if the JSON lacks Version.
        /// </summary>
        public static TupleClass<string> GetFirmwareVersion(IntPtr printerPtr)
        {
            int ret = -1;
            string str = string.Empty;
            IntPtr ptr = IntPtr.Zero;
            try
            {
                int maxlen = 256;
                ptr = Marshal.AllocHGlobal(maxlen * 2);
                ret = HiotCore.GetFirmwareVersion(printerPtr, ptr, ref maxlen);
                if (ret > 0)
                {
                    Byte[] _json_bytes = new Byte[ret * 2];
                    Marshal.Copy(ptr, _json_bytes, 0, ret * 2);
                    string json = System.Text.Encoding.Unicode.GetString(_json_bytes);
                    FirmwareVersionJson vObj = Newtonsoft.Json.JsonConvert.DeserializeObject<FirmwareVersionJson>(json);
                    if (vObj != null)
                        str = vObj.Version;
                }
                else
                {
                    CsharpLog.HLog.Debug(string.Format("GetFirmwareVersion failure! ret:{0}",ret));
                }
            }
            catch (Exception ex)
            {
                CsharpLog.HLog.Debug("GetFirmwareVersion failure:" + ex);
            }
            finally
            {
                if (IntPtr.Zero != ptr)
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }
            return new TupleClass<string>(ret, str);
        }

        /// <summary>
        /// Same buffer pattern with 128 characters (256 bytes). Only the address string is
        /// returned: empty on failure, null if the JSON lacks MacAddress.
        /// </summary>
        public static string GetMacAddress(IntPtr printerPtr)
        {
            int ret = -1;
            string mac = "";
            IntPtr ptr = IntPtr.Zero;
            try
            {
                int maxlen = 128;
                ptr = Marshal.AllocHGlobal(maxlen * 2);
                ret = HiotCore.GetMacAddress(printerPtr, ptr, ref maxlen);
                if (ret > 0)
                {
                    Byte[] _json_bytes = new Byte[ret * 2];
                    Marshal.Copy(ptr, _json_bytes, 0, ret * 2);
                    string json = System.Text.Encoding.Unicode.GetString(_json_bytes);
                    MacAddressJson vObj = Newtonsoft.Json.JsonConvert.DeserializeObject<MacAddressJson>(json);
                    if (vObj != null)
                        mac = vObj.MacAddress;
                }
                else
                {
                    CsharpLog.HLog.Debug(string.Format("GetMacAddress failure! ret:{0}",ret));
                }
            }
            catch (Exception ex)
            {
                CsharpLog.HLog.Debug("GetMacAddress failure:" + ex);
            }
            finally
            {
                if (IntPtr.Zero != ptr)
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }
            return mac;
        }


        /// <summary>
        /// ssid and password go straight to the native USB connect call. Only the return code is
        /// logged, and -1 means the call threw.
        /// </summary>
        public static int ConnectToWLAN(IntPtr printerPtr, string ssid, string password)
        {
            int ret = -1;
            try
            {
                ret = HiotCore.UsbConnectToAp(printerPtr, ssid, password);
                CsharpLog.HLog.Debug(string.Format("ConnectToWLAN ret:{0}", ret));
            }
            catch (Exception ex)
            {
                CsharpLog.HLog.Debug("UsbConnectToAp failure" + ex);
            }
            return ret;
        }

        public class SerialNumberJson
        {
            public string SerialNumber { get; set; }
        }

        /// <summary>
        /// Same buffer pattern with 256 characters. Only the serial string is returned, so callers
        /// see failure as an empty string.
        /// </summary>
        public static string GetSerialNumber(IntPtr printerPtr)
        {
            int ret = -1;
            string sn = string.Empty;
            IntPtr ptr = IntPtr.Zero;
            try
            {
                int maxlen = 256;
                ptr = Marshal.AllocHGlobal(maxlen * 2);
                ret = HiotCore.GetSerialNumber(printerPtr, ptr, ref maxlen);
                if (ret > 0)
                {
                    Byte[] _json_bytes = new Byte[ret * 2];
                    Marshal.Copy(ptr, _json_bytes, 0, ret * 2);
                    string json = System.Text.Encoding.Unicode.GetString(_json_bytes);
                    if (json != null)
                    {
                        var mObj = Newtonsoft.Json.JsonConvert.DeserializeObject<HIoTManager.SerialNumberJson>(json);
                        if (mObj != null)
                            sn = mObj.SerialNumber;
                        else
                            ret = -1;
                    }
                    else
                        ret = -1;
                }
                else
                {
                    CsharpLog.HLog.Debug(string.Format("GetSerialNumber failure! ret:{0}",ret));
                }
            }
            catch (Exception ex)
            {
                CsharpLog.HLog.Debug("GetSerialNumber failure:" + ex);
            }
            finally
            {
                if (IntPtr.Zero != ptr)
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }
            return sn;
        }

        /// <summary>
        /// Sends station Wi-Fi credentials to the printer. The native code is returned and logged,
        /// and -1 means an exception.
        /// </summary>
        public static int SetWifi(IntPtr printerPtr, string ssid, string password)
        {
            int ret = -1;
            try
            {
                ret = HiotCore.SetWifiSta(printerPtr, ssid, password);
                CsharpLog.HLog.Debug(string.Format("SetWifiSta ret:{0}", ret));
            }
            catch (Exception ex)
            {
                CsharpLog.HLog.Debug("SetWifi failure" + ex);
            }
            return ret;
        }

        /// <summary>
        /// channel and on are passed unchanged; the meaning of channel values is defined by the
        /// native side.
        /// </summary>
        public static int SetPhysicalConnect(IntPtr printerPtr, int channel, bool on)
        {
            int ret = -1;
            try
            {
                ret = HiotCore.SetPhysicalConnect(printerPtr, channel, on);
                CsharpLog.HLog.Debug(string.Format("SetPhysicalConnect ret:{0}", ret));
            }
            catch (Exception ex)
            {
                CsharpLog.HLog.Debug("SetPhysicalConnect failure" + ex);
            }
            return ret;
        }

        /// <summary>
        /// The native side writes the state into is_on. If it throws, is_on keeps the caller's
        /// value and -1 is returned.
        /// </summary>
        public static int GetPhysicalConnectStatus(IntPtr printerPtr, int channel, ref int is_on)
        {
            int ret = -1;
            try
            {
                ret = HiotCore.GetPhysicalConnectStatus(printerPtr, channel, ref is_on);
                CsharpLog.HLog.Debug(string.Format("GetPhysicalConnectStatus ret:{0}", ret));
            }
            catch (Exception ex)
            {
                CsharpLog.HLog.Debug("GetPhysicalConnectStatus failure" + ex);
            }
            return ret;
        }

        /// <summary>
        /// Same pattern as SetPhysicalConnect for the network connection on the given channel.
        /// </summary>
        public static int SetNetworkConnect(IntPtr printerPtr, int channel, bool on)
        {
            int ret = -1;
            try
            {
                ret = HiotCore.SetNetworkConnect(printerPtr, channel, on);
                CsharpLog.HLog.Debug(string.Format("SetNetworkConnect ret:{0}", ret));
            }
            catch (Exception ex)
            {
                CsharpLog.HLog.Debug("SetNetworkConnect failure" + ex);
            }
            return ret;
        }

        /// <summary>
        /// Same pattern as GetPhysicalConnectStatus; CheckConnectStatus relies on it returning -1
        /// when the native call throws.
        /// </summary>
        public static int GetNetworkConnectStatus(IntPtr printerPtr, int channel, ref int is_on)
        {
            int ret = -1;
            try
            {
                ret = HiotCore.GetNetworkConnectStatus(printerPtr, channel, ref is_on);
                CsharpLog.HLog.Debug(string.Format("GetNetworkConnectStatus ret:{0}", ret));
            }
            catch (Exception ex)
            {
                CsharpLog.HLog.Debug("GetNetworkConnectStatus failure" + ex);
            }
            return ret;
        }

        /// <summary>
        /// The address, mask, gateway and DNS strings are passed as given; no format check is made
        /// here.
        /// </summary>
        public static int SetEthernet(IntPtr printerPtr, int ip_mode, string ip_address, string ip_mask, string ip_gateway, int dns_mode, string dns_primary, string dns_standby)
        {
            int ret = -1;
            try
            {
                ret = HiotCore.SetEthernet(printerPtr, ip_mode, ip_address, ip_mask, ip_gateway, dns_mode, dns_primary, dns_standby);
                CsharpLog.HLog.Debug(string.Format("SetEthernet ret:{0}", ret));
            }
            catch (Exception ex)
            {
                CsharpLog.HLog.Debug("SetEthernet failure" + ex);
            }
            return ret;
        }

        /// <summary>
        /// Uses a 1024-character (2048-byte) buffer and returns the decoded JSON text unparsed, or
        /// an empty string on failure.
        /// </summary>
        public static string GetEthernet(IntPtr printerPtr)
        {
            string retStr = string.Empty;
            IntPtr ptr = IntPtr.Zero;
            try
            {
                int maxlen = 1024;
                ptr = Marshal.AllocHGlobal(maxlen * 2);
                int ret = HiotCore.GetEthernet(printerPtr, ptr, ref maxlen);
                if (ret > 0)
                {
                    Byte[] _json_bytes = new Byte[ret * 2];
                    Marshal.Copy(ptr, _json_bytes, 0, ret * 2);
                    retStr = System.Text.Encoding.Unicode.GetString(_json_bytes);
                }
                else
                {
                    CsharpLog.HLog.Debug(string.Format("GetEthernet info failure! ret:{0}",ret));
                }
            }
            catch (Exception ex)
            {
                CsharpLog.HLog.Debug(string.Format("GetEthernet info failure! EX:{0}", ex));
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }
            return retStr;
        }

        public static int ResetEthernet(IntPtr printerPtr)
        {
            int ret = -1;
            try
            {
                ret = HiotCore.ResetEthernet(printerPtr);
                CsharpLog.HLog.Debug(string.Format("ResetEthernet ret:{0}", ret));
            }
            catch (Exception ex)
            {
                CsharpLog.HLog.Debug("ResetEthernet failure" + ex);
            }
            return ret;
        }

        /// <summary>
        /// Parsed station Wi-Fi settings; WifiState defaults to 0 when the key is absent.
        /// </summary>
        public class WifiStaInfoJson
        {
            public string Ssid { get; set; }
            public string Password { get; set; }
            public int WifiState { get; set; }
        }

        /// <summary>
        /// Same 1024-character buffer as GetEthernet, but parsed into WifiStaInfoJson. Returns null
        /// on failure.
        /// </summary>
        public static WifiStaInfoJson GetWifiSta(IntPtr printerPtr)
        {
            WifiStaInfoJson info = null;
            IntPtr ptr = IntPtr.Zero;
            try
            {
                int maxlen = 1024;
                ptr = Marshal.AllocHGlobal(maxlen * 2);
                int ret = HiotCore.GetWifiSta(printerPtr, ptr, ref maxlen);
                if (ret > 0)
                {
                    Byte[] _json_bytes = new Byte[ret * 2];
                    Marshal.Copy(ptr, _json_bytes, 0, ret * 2);
                    string json = System.Text.Encoding.Unicode.GetString(_json_bytes);
                    info = Newtonsoft.Json.JsonConvert.DeserializeObject <WifiStaInfoJson>(json);
                    // The log line includes ssid and state but leaves out the password.
                    if (info != null)
                        CsharpLog.HLog.Debug(string.Format("GetWifiSta info: ssid:{0} state:{1}", info.Ssid, info.WifiState));
                }
                else
                {
                    CsharpLog.HLog.Debug(string.Format("GetWifiSta info failure! ret:{0}",ret));
                }
            }
            catch (Exception ex)
            {
                CsharpLog.HLog.Debug(string.Format("GetWifiSta info failure! EX:{0}", ex));
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }
            return info;
        }

        /// <summary>
        /// Returns the native code, or -1 if the native call throws.
        /// </summary>
        public static int ResetWifiSta(IntPtr printerPtr)
        {
            int ret = -1;
            try
            {
                ret = HiotCore.ResetWifiSta(printerPtr);
                CsharpLog.HLog.Debug(string.Format("ResetWifiSta ret:{0}", ret));
            }
            catch (Exception ex)
            {
                CsharpLog.HLog.Debug("ResetWifiSta failure" + ex);
            }
            return ret;
        }

        public static int SetConnectChannel(IntPtr printerPtr, HiotCore.PhysicalConnectCH physicalConnectCH, HiotCore.ConnectProtocol connectProtocol)
        {
            return 1;
        }



        /// <summary>
        /// Queries channel 3 into ipv4_state and channel 4 into ipv6_state. Returns 1 when
        /// connected on either channel, -1 when both calls return 0, and 0 otherwise.
        /// </summary>
        public static int CheckConnectStatus(IntPtr printerPtr)
        {
            int ipv4_state = -1;
            int ipv6_state = -1;
            int ret_ipv4 = GetNetworkConnectStatus(printerPtr, 3, ref ipv4_state);
            int ret_ipv6 = GetNetworkConnectStatus(printerPtr, 4, ref ipv6_state);
            // Either channel alone is enough: ret_ipv4 = 2 with ipv4_state = 1 returns 1 whatever
            // channel 4 reports.
            if ((ret_ipv4 == 2 && ipv4_state == 1) || (ret_ipv6 == 2 && ipv6_state == 1))
            {
                CsharpLog.HLog.Info("NetworkConnected");
                return 1;
            }
            else if (ret_ipv4 == 0 && ret_ipv6 == 0)
            {
                CsharpLog.HLog.Info(string.Format("ConfNetworkProgress:ret_ipv4:{0} ret_ipv6:{1}", ret_ipv4, ret_ipv6));
                return -1;
            }
            else
            {
                CsharpLog.HLog.Info(string.Format("ConfNetworkProgress:ret_ipv4:{0} ret_ipv6:{1}", ret_ipv4, ret_ipv6));
                return 0;
            }
        }

        #endregion
    }
}
