using System;
using System.Collections.Generic;
using System.Configuration;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using belsatra;
using belsatra.Models;
using belsatra.Models.Core;
using belsatra.Types;
using belsatra.ViewModels;
using BigDataLibrary;
using Newtonsoft.Json;

namespace Host
{
    /// <summary>
    /// The host's part: set the plug-in up at start, answer its MainBridge calls, release it at
    /// the end.
    /// </summary>
    public partial class App : Application
    {
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var settings = ConfigurationManager.AppSettings;
            BelsaTraGlobal.LoadAppSettings();
            BelsaTraGlobal.Init(settings["Language"]);

            // The host's list of printers: a printer the wizard finished with joins it, one the
            // diagnosis removes leaves it.
            MainBridge.updateLastUsageTime = name =>
            {
                if (!MainBridge.eMPrinter.Contains(name))
                {
                    MainBridge.eMPrinter.Add(name);
                }
            };
            MainBridge.RemovePrinterDirectly = name => MainBridge.eMPrinter.Remove(name);
            MainBridge.Add_IsExistInMainList = name => MainBridge.eMPrinter.Contains(name);

            // For a printer in that list the pages ask the host, which asks the printer over HIoT.
            MainBridge.Add_GetSerialNumber = name => Hiot(name, string.Empty, HIoTManager.GetSerialNumber);
            MainBridge.Add_GetFwVersion = name => Hiot(name, null, h => HIoTManager.GetFirmwareVersion(h).Item2);
            MainBridge.Add_GetPrinterStatus = name => Hiot(name, (int)PrinterStatus.OFFLINE, h =>
                Enum.TryParse(HIoTManager.GetPrinterStatusInfo(h).Item2?.State, true, out PrinterStatus s) ? (int)s : (int)PrinterStatus.OFFLINE);
            MainBridge.Add_PrinterReport = name => Hiot(name, -1, HiotCore.PrintReport);
            MainBridge.Add_ConnectToWLAN = (name, ssid, password) => Hiot(name, -1, h => HIoTManager.ConnectToWLAN(h, ssid, password));
            MainBridge.Add_CheckConnectToWLANStatus = name => Hiot(name, -1, HIoTManager.CheckConnectStatus);
            MainBridge.Add_GetPrinterIp = name => Hiot(name, string.Empty, h =>
            {
                int len = 512;
                IntPtr buf = Marshal.AllocHGlobal(len * 2);
                try
                {
                    return HiotCore.GetPrinterIp(h, buf, ref len, false) > 0
                        ? JsonConvert.DeserializeAnonymousType(BelsaTraGlobal.IntPtr2String(buf, len), new { Ip = "" }).Ip
                        : string.Empty;
                }
                finally
                {
                    Marshal.FreeHGlobal(buf);
                }
            });

            // Head alignment is the host's own step: the finish page offers it for a printer whose
            // serial the host has not yet taken over, and hands the printer over to it. An empty
            // serial names no printer, so it is never counted as aligned.
            var aligned = new HashSet<string>();
            string offered = null;
            MainBridge.isPrintHeadAdjust = sn => !string.IsNullOrEmpty(offered = sn) && aligned.Contains(sn);
            PageFinishModel.RefreshThePrinter = reason =>
            {
                if ("PrintHeadAdjust".Equals(reason))
                {
                    aligned.Add(offered);
                }
            };

            var bigData = BigDataProvider.BigDataInstance;
            await bigData.Configure(settings["AnalyticsUrl"], settings["AnalyticsAppKey"], settings["AppVersion"]);
            await bigData.UserConsent(true);
            await bigData.StartSession();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Task.Run(() => BigDataProvider.BigDataInstance.EndSession()).Wait();
            BelsaTraGlobal.Clear();
            base.OnExit(e);
        }

        /// <summary>
        /// Opens the printer's HIoT handle, makes one call on it and closes it; failed when no
        /// handle opens.
        /// </summary>
        private static T Hiot<T>(string printerName, T failed, Func<IntPtr, T> call)
        {
            IntPtr h = HIoTManager.HiotInit(printerName);
            if (h == IntPtr.Zero)
            {
                return failed;
            }
            try
            {
                return call(h);
            }
            finally
            {
                HIoTManager.HiotEnd(h);
            }
        }
    }
}
