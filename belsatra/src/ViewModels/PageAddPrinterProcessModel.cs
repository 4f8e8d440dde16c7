/*
 * Drives the progress page shown while a printer is being added. to_install runs the install on a
 * background thread through BelsaTraGlobal.Install.InstallPrinter, retrying failed attempts. The
 * installer reports each stage back through doRetry to Process, which turns the stage into a
 * percentage and a localized message and starts timed progress fills for the slow stages. The
 * userAbort flag is shared by the install thread, the fill tasks and the Exit path: setting it
 * stops retries and fills, and it skips the finish page. When the install is not aborted, control
 * moves to PageFinish on the UI thread.
 */
using belsatra.Types;
using belsatra.ViewModels.Common;
using belsatra.Models.Interfaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using belsatra.Models;
using System.Threading.Tasks;
using System.Threading;
using belsatra.Models.Core;
using belsatra.Views.CustomWindows;
using System;
using belsatra.Views;
using belsatra.Models.Interfaces.Types;
using System.Linq;
using System.Runtime.InteropServices;
using BigDataLibrary;
using Newtonsoft.Json;
using System.Collections.Generic;
using CommonStylesLib.MsgWindows;
using CsharpLog;

namespace belsatra.ViewModels
{
    class PageAddPrinterProcessModel : ViewModelBase
    {
        #region properties

        #region Msg

        string _msg = "";
        public string ShowMsg
        {
            get { return _msg; }
            set
            {
                _msg = value;
                RaisePropertyChanged("ShowMsg");
            }
        }
        #endregion

        #region ProgressVal

        double _Progress_val = 0;
        /// <summary>
        /// Setting this also raises ImageOpacityVal because that value is computed from it; the
        /// timed fill writes it under progressLock from a worker task.
        /// </summary>
        public double ProgressVal
        {
            get { return _Progress_val; }
            set
            {
                _Progress_val = value;
                RaisePropertyChanged("ProgressVal");
                RaisePropertyChanged("ImageOpacityVal");
            }
        }

        #endregion

        #region ImageOpacityVal

        /// <summary>
        /// Maps the 0–100 percentage onto an opacity of 0–1, so a value of 60 gives 0.6.
        /// </summary>
        public double ImageOpacityVal
        {
            get
            {
                return ProgressVal / 100.0;
            }
        }


        #endregion

        #region ShowProcessText

        string _showProcessText = "";
        public string ShowProcessText
        {
            get { return _showProcessText; }
            set
            {
                _showProcessText = value;
                RaisePropertyChanged("ShowProcessText");
            }
        }

        #endregion

        #region busy

        private System.Windows.Visibility busyImgVisibility = Visibility.Hidden;
        /// <summary>
        /// Stays hidden until the user confirms Exit; it is then shown while the install thread is
        /// being stopped.
        /// </summary>
        public System.Windows.Visibility BusyImgVisibility
        {
            get
            {
                return busyImgVisibility;
            }
            set
            {
                busyImgVisibility = value;
                RaisePropertyChanged("BusyImgVisibility");
            }
        }

        /// <summary>
        /// Closed before the finish page is shown if it is still visible, and cleared after an
        /// exit.
        /// </summary>
        private CommonStylesLib.MsgWindows.PromptWindow dialogBack = null;

        #endregion

        #endregion

        #region private variable

        /// <summary>
        /// Set only by to_endInstall. The retry loop, doRetry and the timed fill read it, and it is
        /// also passed by ref into InstallPrinter.
        /// </summary>
        private bool userAbort = false;

        /// <summary>
        /// Filled by InstallPrinter through its ref parameter; while it is empty the serial number
        /// lookup does nothing.
        /// </summary>
        string printerName = string.Empty;

        /// <summary>
        /// Copied into Information after the install, whether it succeeded or failed.
        /// </summary>
        string SerialNumber = string.Empty;

        // Held while ProgressVal is read and set, so a timed fill cannot undo what Process set.
        private readonly object progressLock = new object();
        #endregion

        #region ctor

        public PageAddPrinterProcessModel()
        {
        }

        /// <summary>
        /// 俄语获取序列号，从页面获取序列号显示已被拷贝返回尾数为00的序列号，故这里取的主界面序列号
        /// 若主界面序列号为空则从打印机重新获取，不做判空，后台获取超时几分钟
        /// </summary>
        private void GetPrintetSN()
        {
            // The serial number is first taken from the main list entry; the device is only opened
            // when that entry is missing or returns an empty string.
            if (string.IsNullOrEmpty(printerName)) return;
            IntPtr hpdev = IntPtr.Zero;
            bool exinmainlist = false;
            if (MainBridge.Add_IsExistInMainList != null)
            {
                exinmainlist = MainBridge.Add_IsExistInMainList(printerName);
            }
            int tries = 0;
            string sn = string.Empty;
            if (exinmainlist)
            {
                sn = MainBridge.Add_GetSerialNumber(printerName);
                SerialNumber = sn;
            }
            if (string.IsNullOrEmpty(sn))
            {
                string[] notlanguagedrivernamelist = null;
                int driverCount = 0;
                // The setting holds one driver name per line; either Windows or Unix line breaks
                // are accepted, and blank or whitespace-only lines are dropped after trimming.
                string[] names = BelsaTraGlobal.ModleSettings.AppSettings.Settings["NotLanguageDriverNames"].Value.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                if (names != null)
                {
                    notlanguagedrivernamelist = (from a in names where !string.IsNullOrEmpty(a.Trim()) select a.Trim()).ToArray();
                    driverCount = (notlanguagedrivernamelist == null ? 0 : notlanguagedrivernamelist.Length);
                }
                // Opens the device up to three times, 2 seconds apart; a non-zero handle sets
                // tries to 3 to end the loop at once.
                do
                {
                    hpdev = HiotCore.OpenHLM(printerName, notlanguagedrivernamelist, driverCount);
                    if (hpdev != IntPtr.Zero)
                    {
                        tries = 3;
                    }
                    else
                    {
                        tries++;
                        Thread.Sleep(2000);
                        HLog.Info("OpenHLM error");
                    }
                }
                while (tries < 3);
                tries = 0;
                int count = 512;
                IntPtr buffer = Marshal.AllocHGlobal(count * sizeof(char));
                // Reads the serial number up to three times, 500 ms apart, so the two loops
                // together can block for about 7.5 seconds.
                do
                {
                    sn = HIoTManager.GetSerialNumber(hpdev);
                    if (!string.IsNullOrEmpty(sn))
                    {
                        tries = 3;
                        SerialNumber = sn;
                    }
                    else
                    {
                        tries++;
                        Thread.Sleep(500);
                        HLog.Info("GetSerialNumber error." + sn);
                    }
                }
                while (tries < 3);
                Marshal.FreeHGlobal(buffer);
                // Closes the handle by ref and then clears the local copy.
                HiotCore.CloseHLM(ref hpdev);
                hpdev = IntPtr.Zero;
            }
        }

        private Thread threadInstall = null;
        /// <summary>
        /// Raises the abort flag first so the install loop and progress fills see it, then waits at
        /// most 5 seconds for the install thread before dropping the reference.
        /// </summary>
        public void to_endInstall()
        {
            try
            {
                userAbort = true;
                if (threadInstall != null && threadInstall.IsAlive)
                {
                    threadInstall.Join(5000);
                }
            }
            catch (Exception ex)
            {
                HLog.Info(ex.StackTrace);
            }
            threadInstall = null;
        }

        /// <summary>
        /// Used as the installer's stage callback: it updates the display, and its return value
        /// tells the installer whether to keep going.
        /// </summary>
        private bool doRetry(InstallProcess process, Page page)
        {
            Process(process, page);
            return !userAbort;
        }

        /// <summary>
        /// 执行安装打印机
        /// </summary>
        public void to_install(Page page)
        {
            // Runs on a dedicated named thread so the install and its retries do not block the UI;
            // UI work is marshalled back through the page's Dispatcher.
            threadInstall = new Thread(async () =>
            {
                Dictionary<string, string> bigDataInfo = new Dictionary<string, string>();
                try
                {
                    try
                    {
                        HLog.Info(Newtonsoft.Json.JsonConvert.SerializeObject(Information));
                        printerName = string.Empty;
                        // Starts as Failed so the retry loop runs at least once.
                        InstallResult result = new InstallResult(RDExit.Failed, 0, InstallProcess.PAPP_CheckPrinter);
                        int timeoutSec = 30;
                        int trycount = 0;
                        timeoutSec = BelsaTraGlobal.getAppSettingIntVal("CheckResultTimeout", timeoutSec);
                        trycount = BelsaTraGlobal.getAppSettingIntVal("FailedTryCount", trycount);
                        // FailedTryCount counts retries, so one is added for the first attempt;
                        // with the default of 0 there is one attempt, and a setting of 2 gives up
                        // to 3.
                        trycount += 1;
                        // Stops on the first non-Failed result, after the last allowed attempt, or
                        // as soon as an abort is seen.
                        for (int i = 0; i < trycount && result.Exit == RDExit.Failed; i++)
                        {
                            HLog.Info(string.Format("to install {0}", i + 1));
                            if (userAbort)
                            {
                                break;
                            }
                            // USB installs map to USB; all others map to WSD_Direct when
                            // Information.IsWsdDirect is set, or to WSD otherwise. The extra
                            // callback passes false to ChangeRefresh for the printer being added.
                            result = BelsaTraGlobal.Install.InstallPrinter(Information, InstallType == Types.InstallType.USB ? DeviceInstallType.USB : Information.IsWsdDirect ? DeviceInstallType.WSD_Direct : DeviceInstallType.WSD, process => doRetry(process, page), ref printerName, false, timeoutSec, _pName =>
                            {
                                MainBridge.ChangeRefresh?.Invoke(_pName, false);
                            }, ref userAbort);
                        }
                        if (result.Exit == RDExit.Failed)
                        {
                            HLog.Info(string.Format("add printer err.{0}.", result.Code));
                            //返回生产日志
                            bigDataInfo.Add("result", "failed");
                        }
                        else
                        {
                            HLog.Info("add printer ok.printer name " + printerName + ".");
                            //返回生产日志
                            bigDataInfo.Add("result", "succeed");
                        }
                        // Information is updated even after a failure, so PageFinish receives the
                        // name and serial number the run produced.
                        Information.PrinterName = printerName;
                        Information.SerialNumber = SerialNumber;
                        bigDataInfo.Add("printerName", printerName);
                        bigDataInfo.Add("userAbort", userAbort + "");
                        // After an abort the Exit path clears the frame, so the finish page is
                        // skipped.
                        if (!userAbort)
                        {
                            page.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                if (dialogBack != null && dialogBack.IsVisible)
                                {
                                    dialogBack.Close();
                                }
                                PageFinish pageFinish = new PageFinish();
                                MainBridge.Seccondframe.Content = pageFinish;
                                HLog.Info(string.Format("Add printer {0} Result：{1} {2} {3}", printerName, result.Exit, result.Code, result.Process));

                                pageFinish.ToEnd(Information, result, InstallType);
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        HLog.Error(ex.StackTrace);
                    }
                }
                finally
                {
                    // For non-USB installs, ChangeRefresh is called again with null and true once
                    // the run ends, whatever the outcome.
                    if (InstallType != Types.InstallType.USB)
                    {
                        MainBridge.ChangeRefresh?.Invoke(null, true);
                    }
                    // The usage event is sent in finally, so it reports aborted and failed runs
                    // along with successful ones.
                    await BigDataProvider.BigDataInstance.EndEvent("Add a wireless printer", bigDataInfo);
                }
            })
            { Name = "Printer add process" };
            threadInstall.Start();
        }

        #endregion

        /// <summary>
        /// Each installer stage sets a fixed percentage and a resource key for the message.
        /// AddWsdUsbPrinter and, for USB, CheckPrinter also start a timed fill that creeps forward
        /// while the slow step runs.
        /// </summary>
        public void Process(InstallProcess process, Page page)
        {
            double newVal = ProgressVal;
            string msg = "";
            switch (process)
            {
                case InstallProcess.PAPP_CheckIppPrinter:
                    newVal = 0;
                    msg = "PAPP_CheckIppPrinter";
                    break;
                case InstallProcess.PAPP_RemoveIppPrinter:
                    newVal = 10;
                    msg = "PAPP_RemoveIppPrinter";
                    break;
                case InstallProcess.PAPP_RemoveWsdUsbPrinter:
                    newVal = 20;
                    msg = "PAPP_RemoveWsdUsbPrinter";
                    break;
                case InstallProcess.PAPP_RemoveDeviceForUsb:
                    newVal = 30;
                    msg = "PAPP_RemoveDeviceForUsb";
                    break;
                case InstallProcess.PAPP_InstallDriver:
                    newVal = 40;
                    msg = "PAPP_InstallDriver";
                    break;
                case InstallProcess.PAPP_AddWsdUsbPrinter:
                    newVal = 60;
                    msg = "PAPP_AddWsdUsbPrinter";
                    // The fill ends where the next stage begins: 70 for USB, 80 for network
                    // installs. Over 120 seconds, 60→80 adds one sixth of a percent each second.
                    int newend = InstallType == Types.InstallType.USB ? 70 : 80;
                    updateProgressVal(newVal, newend, 120);
                    break;
                case InstallProcess.PAPP_CheckPrinter:
                    msg = "PAPP_CheckPrinter";
                    // For USB, the check stage fills 70→90 over CheckResultTimeout seconds; with
                    // the default 30 that is about 0.67 per second. Network installs jump straight
                    // to 80.
                    if (InstallType == Types.InstallType.USB)
                    {
                        newVal = 70;
                        int timeoutSec = 30;
                        timeoutSec = BelsaTraGlobal.getAppSettingIntVal("CheckResultTimeout", timeoutSec);
                        updateProgressVal(newVal, 90, timeoutSec);
                    }
                    else
                    {
                        newVal = 80;
                    }

                    break;
                case InstallProcess.PAPP_ApplyPrinterSettings:
                    newVal = 90;
                    msg = "PAPP_ApplyPrinterSettings";
                    break;
                // Unlisted stages keep the current percentage.
                default:
                    break;
            }
            ShowProcessText = string.Format("{0}%", newVal);
            ShowMsg = page.FindResource(msg).ToString();
            HLog.Info("InstallProcess:" + ShowMsg);
            // Taking the lock means a fill tick cannot add its delta between reading and writing
            // this value. A fill whose end is at or below the new value stops on its next tick: a
            // USB fill toward 70 stops once this sets 70.
            lock (progressLock)
            {
                ProgressVal = newVal;
            }
            // Runs only for the Russian version, after the last stage, on whichever thread called
            // Process.
            if (process == InstallProcess.PAPP_ApplyPrinterSettings && MainBridge.RussianVersion)
            {
                GetPrintetSN();
            }
        }

        /// <param name="start">起始值</param>
        /// <param name="end">结束值</param>
        /// <param name="timeout">预估超时时间</param>
        private void updateProgressVal(double start, double end, int timeout)
        {
            // Runs as a separate task, so Process returns at once and the percentage keeps moving
            // while the installer waits.
            Task updatePrgss = new Task(() =>
            {
                double size = end - start;
                // The gap is split into one step per second of the estimate; for example, 70→90
                // over 30 seconds gives about 0.667 per step.
                double delta = size / timeout;
                for (int i = 0; i < timeout; i++)
                {
                    lock (progressLock)
                    {
                        // Checked before each step, so the fill stops once a later stage has
                        // already reached its end value or the user aborts.
                        if (ProgressVal >= end || userAbort) break;
                        ProgressVal += delta;
                    }
                    Thread.Sleep(1000);
                    // Rounded here because repeated fractional steps would otherwise show long
                    // decimals.
                    ShowProcessText = string.Format("{0}%", Math.Round(ProgressVal));
                }
            });
            updatePrgss.Start();
        }

        #region override

        /// <summary>
        /// Going back is not supported from this page; nothing happens.
        /// </summary>
        public override void Back(object parameter)
        {
        }

        /// <summary>
        /// Only asks for confirmation when an install thread exists; otherwise Exit does nothing.
        /// </summary>
        public override void Exit(object parameter)
        {
            if (threadInstall != null)
            {
                PromptWindow dialog = new PromptWindow();
                PopupWindowGlobal.SetDataContent(dialog, "Common_MsgExitTitle", "Common_MsgExitCommonContent", "Button_Ok", "Button_CancelTips");
                bool? res = dialog.ShowDialog();
                if (res == true)
                {
                    BusyImgVisibility = Visibility.Visible;
                    // Stopping the install can wait up to 5 seconds for the thread, so it runs off
                    // the UI thread; clearing the frame is sent back to the UI dispatcher.
                    Task killprocess = new Task(() =>
                    {
                        to_endInstall();
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            MainBridge.Seccondframe.Content = null;
                        }));
                        dialogBack = null;
                    });
                    killprocess.Start();
                }
            }
        }

        #endregion
    }
}
