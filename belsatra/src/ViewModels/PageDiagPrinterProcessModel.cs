/*
 * Runs the printer diagnosis page. to_Diag starts a background thread that removes each printer in
 * Informations one at a time, each removal on its own thread with a 45 s limit, while Process
 * moves the progress text, message and image opacity forward. After the loop the thread rescans
 * devices and sets PrinterDiagState to OK when nothing failed, or NG otherwise. That setter
 * rewires Primary_Command to AddPrinter or Retry and swaps the button and title texts.
 * Informations must be set before to_Diag and USBModel before Retry, while Exit confirms, clears
 * the frame and calls to_endInstall to stop the loop before its next printer.
 */
using CommonStylesLib.MsgWindows;
using CsharpLog;
using belsatra.Models;
using belsatra.Models.Interfaces;
using belsatra.Models.Interfaces.Types;
using belsatra.ViewModels.Common;
using belsatra.Views;
using belsatra.Views.CustomWindows;
using System.Collections.Generic;
using System.Management;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace belsatra.ViewModels
{
    class PageDiagPrinterProcessModel : ViewModelBase
    {
        /// <summary>
        /// Used for string-resource lookups and for its Dispatcher. The PrinterDiagState setter
        /// reads it, so it must be assigned before the constructor's first state change.
        /// </summary>
        private Page _page;


        private PrinterDiagState printerDiagState = PrinterDiagState.Unknown;
        public PrinterDiagState PrinterDiagState
        {
            get { return printerDiagState; }
            set
            {
                // Assigning the current value does nothing: it raises no notification and does not
                // rewire the primary command.
                if (printerDiagState != value)
                {
                    printerDiagState = value;
                    RaisePropertyChanged("PrinterDiagState");
                    // Each state sets all four texts together. Processing leaves Primary_Command's
                    // action untouched, so right after construction the primary button does
                    // nothing.
                    switch (printerDiagState)
                    {
                        case PrinterDiagState.OK:
                            this.Primary_Command.ExecuteAction = AddPrinter;
                            PrimaryText = _page.FindResource("Button_Next").ToString();
                            SecondaryText = "Secondary";
                            PageTitleText = "";
                            Btn_ExitText = "";

                            break;
                        case PrinterDiagState.NG:
                            this.Primary_Command.ExecuteAction = Retry;
                            // After a failure the primary button retries, while the secondary
                            // button still closes the page through ClosePage.
                            PrimaryText = _page.FindResource("PagePrinterDiagFinish_FailedBtn").ToString();
                            SecondaryText = _page.FindResource("Btn_Close").ToString();
                            PageTitleText = "";
                            Btn_ExitText = "";
                            break;
                        case PrinterDiagState.Processing:
                        default:
                            PrimaryText = "Primary";
                            SecondaryText = "Secondary";
                            PageTitleText = _page.FindResource("PagePrinterDiagSel_Title").ToString();
                            Btn_ExitText =  _page.FindResource("Btn_Exit").ToString();
                            break;
                    }


                }
            }
        }

        private string pageTitleText;

        public string PageTitleText
        {
            get { return pageTitleText; }
            set { pageTitleText = value; RaisePropertyChanged("PageTitleText"); }
        }

        private string btn_ExitText;

        public string Btn_ExitText
        {
            get { return btn_ExitText; }
            set { btn_ExitText = value; RaisePropertyChanged("Btn_ExitText"); }
        }

        private string primaryText = "Primary";
        public string PrimaryText
        {
            get { return primaryText; }
            set { primaryText = value; RaisePropertyChanged("PrimaryText"); }
        }

        public DelegateCommand Primary_Command { get; set; } = new DelegateCommand();

        private string secondaryText = "Secondary";
        public string SecondaryText
        {
            get { return secondaryText; }
            set { secondaryText = value; RaisePropertyChanged("SecondaryText"); }
        }

        public DelegateCommand Secondary_Command { get; set; } = new DelegateCommand();

        private string _msg = "";
        public string ShowMsg
        {
            get => _msg;
            set
            {
                _msg = value;
                RaisePropertyChanged("ShowMsg");
            }
        }

        private int _Progress_val = 0;
        public int ProgressVal
        {
            get => _Progress_val;
            set
            {
                _Progress_val = value;
                RaisePropertyChanged("ProgressVal");
                RaisePropertyChanged("ImageOpacityVal");
            }
        }

        /// <summary>
        /// Derived from ProgressVal, so 40 gives 0.4 and 100 gives 1.0. ProgressVal's setter raises
        /// this property's change notification.
        /// </summary>
        public double ImageOpacityVal
        {
            get => ProgressVal / 100.0;
        }

        private string _showProcessText = "";
        public string ShowProcessText
        {
            get => _showProcessText;
            set
            {
                _showProcessText = value;
                RaisePropertyChanged("ShowProcessText");
            }
        }

        /// <summary>
        /// The exit confirmation dialog, kept so the diag thread can close it if the diagnosis
        /// finishes while it is open.
        /// </summary>
        private PromptWindow dialogBack = null;
        /// <summary>
        /// Set by to_endInstall and checked by the diag loop before each printer; it does not
        /// interrupt a removal already under way.
        /// </summary>
        bool userAbort = false;
        Thread threadDiag = null;
        /// <summary>
        /// Changing from Unknown to Processing makes the setter run, which fills the title and exit
        /// texts.
        /// </summary>
        public PageDiagPrinterProcessModel(Page page )
        {
            this._page = page;
            Secondary_Command.ExecuteAction = ClosePage;
            this.PrinterDiagState = PrinterDiagState.Processing;
        }

        /// <summary>
        /// Sets userAbort, then waits up to 5 s for the diag thread before aborting it. A thread
        /// that is waiting on a removal or sleeping is joined too.
        /// </summary>
        public void to_endInstall()
        {
            try
            {
                userAbort = true;
                if ((threadDiag != null) && threadDiag.IsAlive)
                {
                    if (!threadDiag.Join(5000))
                    {
                        threadDiag.Abort();
                    }
                }
            }
            catch (System.Exception exx)
            {
                HLog.Info(exx.StackTrace);
            }
            // Cleared even when the join or abort threw, so a later Exit no longer asks for
            // confirmation.
            threadDiag = null;
        }

        public HashSet<InstallInformation> Informations = null;
        public string USBModel;

        /// <summary>
        /// Reads an integer app setting from BelsaTraGlobal.ModleSettings. It returns def_val when
        /// the settings are null, the key is missing or empty, or the trimmed value does not parse,
        /// so " 30 " gives 30 and "abc" gives def_val. TryParse writes 0 on failure, which is why
        /// def_val is restored explicitly.
        /// </summary>
        int getAppSettingIntVal(string key, int def_val)
        {
            int val = def_val;

            if (BelsaTraGlobal.ModleSettings != null)
            {
                var val_set = BelsaTraGlobal.ModleSettings.AppSettings.Settings[key];
                if ((val_set != null) && !string.IsNullOrEmpty(val_set.Value))
                {
                    if (!int.TryParse(val_set.Value.Trim(), out val))
                    {
                        val = def_val;
                    }
                }
            }

            return val;
        }


        public void to_Diag()
        {
            threadDiag = new Thread(() =>
            {
                var device = BelsaTraGlobal.Install.CreateDevice();

                // Progress starts at 10, rises by perProcess for each removed printer and jumps to
                // 100 at the end. perProcess is 80 divided by the count using integer division, so
                // 3 printers give 26 each and the bar reads 10, 36, 62, 88, then 100.
                int st_count = Informations.Count;
                // One event reused for every printer: it is reset before each removal and set by
                // the removal thread when that removal ends.
                ManualResetEvent removalDone = new ManualResetEvent(false);
                int failedCount = 0;
                const int processwhole = 80;
                int perProcess = processwhole / st_count;
                Process(10, _page);
                try
                {
                    foreach (InstallInformation information in Informations)
                    {
                        if (userAbort)
                        {
                            break;
                        }
                        // Looks the OS printer name up by container id first, then by device name
                        // and instance id. An empty result selects removal by device id below.
                        string printerName_os = SystemInfo.GetPrinterNameByContainerId(information.ContainerId);
                        if (string.IsNullOrEmpty(printerName_os))
                        {
                            printerName_os = BelsaTraGlobal.Install.GetPrinterName(information.DeviceName, information.InstanceId);
                        }
                        
                        bool bResult = false;
                        removalDone.Reset();
                        try
                        {
                            Thread uninstall = new Thread(() => {
                                try
                                {
                                    HLog.Info("To Remove:" + printerName_os);
                                    if (string.IsNullOrEmpty(printerName_os))
                                    {
                                        // Replaces '#' in InstanceId with backslashes to form the
                                        // device id. The ESCLUSB software device under the same
                                        // container id is also removed, and that result is
                                        // ignored.
                                        string sDevice_id = information.InstanceId.Replace("#", "\\");
                                        bResult = device.RemoveDeviceByDeviceId(sDevice_id) != RDExit.Romved;

                                        string sContainerId = @"SWD\ESCLUSB\" + information.ContainerId;
                                        device.RemoveDeviceByDeviceId(sContainerId);
                                    }
                                    else
                                    {
                                        // RemovePrinterDirectly is queued on the page's dispatcher
                                        // without waiting for it. The removal result comes only
                                        // from ToRemovePrinter on this thread.
                                        _page.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>
                                        {
                                            MainBridge.RemovePrinterDirectly?.Invoke(printerName_os);
                                        }));
                                        bResult = ToRemovePrinter(printerName_os);
                                    }

                                    if (!bResult)
                                    {
                                        // A failed removal still sets the event below, so it is
                                        // counted once here and the loop does not wait out the 45
                                        // s.
                                        failedCount++;
                                    }

                                    HLog.Info("Remove Result:" + bResult.ToString());
                                    // Progress advances only on this path; a removal that throws
                                    // skips it.
                                    Process(ProgressVal + perProcess, _page);
                                    // Skipped when an exception is thrown above, in which case the
                                    // wait runs the full 45 s and the printer counts as failed.
                                    removalDone.Set();
                                }
                                catch(System.Exception exi)
                                {
                                    HLog.Info(exi.StackTrace);
                                }
                            });
                            uninstall.Start();
                            // Waits at most 45 s for this printer, counting a timeout as failed,
                            // then aborts its thread if it is still alive.
                            if (!removalDone.WaitOne(new System.TimeSpan(0,0,45)))
                                failedCount++;
                            if (uninstall.IsAlive)
                                uninstall.Abort();


                        }
                        catch (System.Exception exx)
                        {
                            removalDone.Reset();
                            HLog.Info(exx.StackTrace);
                        }


                    }

                }
                catch (System.Exception ex)
                {
                    HLog.Error(ex.StackTrace);
                    // Returning from inside the try still runs the finally block, so the final
                    // state is set even after an unexpected error.
                    return;
                }
                finally
                {
                    // Rescans devices whether the loop finished, stopped on userAbort or threw.
                    device.ScanDevices();
                    // Waits 5 s when failedCount is below st_count. When every removal failed, the
                    // result appears at once.
                    if (failedCount < st_count)
                    {
                        Thread.Sleep(5000);
                    }
                    Process(100, _page);
                    // Closes an open exit confirmation dialog through the application dispatcher,
                    // since that dialog belongs to the UI thread.
                    Application.Current.Dispatcher.Invoke(new System.Action(() => { dialogBack?.Close(); }), null);
                    // A single failure or timeout makes the whole diagnosis NG. A run stopped by
                    // userAbort before any failure still ends OK.
                    if (failedCount == 0)
                    {
                        PrinterDiagState = PrinterDiagState.OK;
                    }
                    else
                    {
                        PrinterDiagState = PrinterDiagState.NG;
                    }


                }
            })
            { Name = "Printer diag process"};
            threadDiag.Start();
        }

        /// <summary>
        /// Wraps RemovePrinterForUi so an exception is logged and returned as false, which counts
        /// the printer as failed.
        /// </summary>
        private bool ToRemovePrinter(string printername)
        {
            bool bret = false;
            try
            {
                bret = BelsaTraGlobal.Install.RemovePrinterForUi(printername);
            }
            catch (System.Exception exh)
            {
                HLog.Info(exh.StackTrace);
            }
            return bret;
        }

        /// <summary>
        /// 处理进度
        /// </summary>
        /// <param name="ival"></param>
        /// <param name="page"></param>
        public void Process(int ival, Page page)
        {
            ShowProcessText = string.Format("{0}%", ival);
            ShowMsg = page.FindResource("PagePrinterDiagProcess").ToString();
            HLog.Info("InstallProcess:" + ShowMsg);
            ProgressVal = ival;
        }

        public void ClosePage(object parameter)
        {
            MainBridge.Seccondframe.Content = null;
        }

        /// <summary>
        /// Restarts the flow from the wait-for-USB-disconnect page for USBModel.
        /// </summary>
        public void Retry(object parameter)
        {
            HLog.Info("Retry Diag");
            var page = new PageWaitUsbDisConnect(USBModel);
            MainBridge.Seccondframe.Content = page;
        }

        public void AddPrinter(object parameter)
        {
            HLog.Info("Diag to AddPrinter");
            var page = new PageUsbConnect();
            MainBridge.Seccondframe.Content = page;

        }

        /// <summary>
        /// Back has no effect on this page; it is left through Exit, ClosePage, Retry or
        /// AddPrinter.
        /// </summary>
        public override void Back(object parameter)
        {
            
        }

        public override void Exit(object parameter)
        {
            HLog.Info("Diag Exit");
            // Confirmation is asked only after to_Diag has created the thread. Before that, and
            // after to_endInstall clears it, Exit does nothing.
            if (threadDiag != null)
            {
                dialogBack = new PromptWindow();
                PopupWindowGlobal.SetDataContent(dialogBack, "D_MsgExitTitle", "D_MsgExitCommonContent", "Button_Ok", "Button_CancelTips");
                bool? ret = dialogBack.ShowDialog();
                if (ret == true)
                {
                    // to exit
                    var taskexit = new System.Threading.Tasks.Task(()=>
                    {
                        Application.Current.Dispatcher.Invoke(new System.Action(() => { MainBridge.Seccondframe.Content = null; }), null);
                        to_endInstall();
                        dialogBack = null;
                    });
                    taskexit.Start();
                }
                // Cleared as soon as the dialog closes, so a later Close from the diag thread
                // finds null.
                dialogBack = null;
            }
        }
    }
}
