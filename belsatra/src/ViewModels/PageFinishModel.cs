/*
 * Builds the final page of the add-printer flow. UpdateEndInfor reads the install result and fills
 * in the page's message, detail text, image and up to three buttons (finish, reboot, print-head
 * adjustment, retry, choose another way, close), and each button records an event when it runs.
 * The print-report command runs PrintInforPage on a worker thread. That method gets the printer's
 * status and firmware version either through MainBridge delegates, when the printer is already in
 * the main list, or through a native handle from OpenHiot, and it prints a report only for an idle
 * or sleeping printer whose firmware meets the required version. WsdErrStatus logs the printer's
 * status in the background for some failed results. Result must be set and UpdateEndInfor called
 * before the other methods, because they read Result and send UI updates through the stored page's
 * dispatcher.
 */
using BigDataLibrary;
using CommonStylesLib.MsgWindows;
using CsharpLog;
using belsatra.Models.Core;
using belsatra.Types;
using belsatra.ViewModels.Common;
using belsatra.Views;
using belsatra.Views.CustomWindows;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace belsatra.ViewModels
{
    public class PageFinishModel : ViewModelBase
    {
        /// <summary>
        /// _msg and _msgDetail back the headline and detail text. Both start empty, so the detail
        /// area stays collapsed until a reboot or failure result sets it.
        /// </summary>
        private string _msg = "";
        private string _msgDetail = "";
        /// <summary>
        /// This handler is static, so every instance shares it. The finish actions call it with
        /// "PrintHeadAdjust" when print-head adjustment was chosen and with null otherwise, and
        /// they skip it when nothing is attached.
        /// </summary>
        public static RefreshThePrinterHandler RefreshThePrinter;
        public string ShowMsg
        {
            get { return _msg; }
            set
            {
                _msg = value;
                RaisePropertyChanged("ShowMsg");
            }
        }

        /// <summary>
        /// The setter also raises MsgDetailVisibility, because that value is computed from this
        /// text and the view would not otherwise read it again.
        /// </summary>
        public string ShowMsgDetail
        {
            get { return _msgDetail; }
            set
            {
                _msgDetail = value;
                RaisePropertyChanged("ShowMsgDetail");
                RaisePropertyChanged("MsgDetailVisibility");
            }
        }

        private Uri uriFinishImage = null;
        public Uri FinishImage
        {
            get { return uriFinishImage; }
            set
            {
                uriFinishImage = value;
                RaisePropertyChanged("FinishImage");
            }
        }

        private Visibility _addok_visibility = Visibility.Visible;
        public Visibility AddOKVisibility
        {
            get
            {
                // Under the Russian build flag the getter reports Collapsed whatever was stored,
                // so setting Visible has no effect there.
                return MainBridge.RussianVersion ? Visibility.Collapsed : _addok_visibility;
            }
            set
            {
                _addok_visibility = value;
                RaisePropertyChanged("AddOKVisibility");
                // PrintReportVisibility has no setter and is computed from AddOKVisibility, so its
                // change has to be announced here.
                RaisePropertyChanged("PrintReportVisibility");
            }
        }

        private Visibility printerAdjustVisibility = Visibility.Collapsed;
        public Visibility PrinterAdjustVisibility
        {
            get { return printerAdjustVisibility; }
            set
            {
                printerAdjustVisibility = value;
                RaisePropertyChanged("PrinterAdjustVisibility");
            }
        }

        private Visibility addErrorVisibility = Visibility.Collapsed;
        public Visibility AddErrorVisibility
        {
            get { return addErrorVisibility; }
            set
            {
                addErrorVisibility = value;
                RaisePropertyChanged("AddErrorVisibility");
            }
        }
        private Thickness _marginGrid;
        public Thickness MarginGrid
        {
            get { return _marginGrid; }
            set
            {
                _marginGrid = value;
                RaisePropertyChanged("MarginGrid");
            }
        }

        private string _retryRebootCommandTextE = "";
        public string RetryRebootCommandTextE
        {
            get { return _retryRebootCommandTextE; }
            set
            {
                _retryRebootCommandTextE = value;
                RaisePropertyChanged("RetryRebootCommandTextE");
            }
        }
        public DelegateCommand RetryRebootCommandE { get; set; }

        public DelegateCommand PrintReportCommand { get; set; }

        /// <summary>
        /// Returns Visible only when the add-success area shows and the printer report is
        /// supported. For example, a Russian build or a null PrinterReport gives Collapsed. As a
        /// result, PrintInforPage started from this button always sees a non-null
        /// Information.PrinterReport when it reads SuportVer.
        /// </summary>
        public Visibility PrintReportVisibility
        {
            get
            {
                if (AddOKVisibility == Visibility.Visible)
                {
                    if (Information.PrinterReport != null && Information.PrinterReport.IsSuport)
                    {
                        return Visibility.Visible;
                    }
                }

                return Visibility.Collapsed;
            }
        }

        public Visibility MsgDetailVisibility
        {
            get
            {
                if (string.IsNullOrEmpty(ShowMsgDetail))
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Must be set before UpdateEndInfor or WsdErrStatus runs, since both read Result.Exit with
        /// no null check.
        /// </summary>
        public Models.Interfaces.Types.InstallResult Result { get; set; }

        private bool isOk = false;
        /// <summary>
        /// 安装结果
        /// </summary>
        public bool InstallOk
        {
            get { return isOk; }
            set
            {
                isOk = value;
                RaisePropertyChanged("InstallOk");
            }
        }

        /// <summary>
        /// UpdateEndInfor sets this field. ShowLoading and ShowMsgDialog use its Dispatcher, so
        /// they depend on UpdateEndInfor having run first.
        /// </summary>
        private Views.PageFinish mPage = null;
        /// <summary>
        /// Holds the status-logging thread from WsdErrStatus. A second call replaces the reference
        /// and does not wait for the earlier thread.
        /// </summary>
        private Thread _statusThread = null;
        private Visibility loadingWaitVisibility = Visibility.Collapsed;

        public PageFinishModel()
        {
            // Starts with an action that does nothing. UpdateEndInfor replaces it on the
            // print-head adjustment paths and the failure path, which are also the paths that show
            // AddErrorVisibility.
            RetryRebootCommandE = new DelegateCommand();
            RetryRebootCommandE.ExecuteAction = new Action<object>(o =>
            {

            });

            PrintReportCommand = new DelegateCommand();
            PrintReportCommand.ExecuteAction = new Action<object>(async o =>
            {
                // PrintInforPage makes blocking native and bridge calls, so it runs on a new
                // thread. The lambda does not wait for that thread, so the event below is recorded
                // while the report may still be in progress.
                var th = new Thread(new ThreadStart(PrintInforPage));
                th.Start();
                await BigDataProvider.BigDataInstance.RecordEvent("PrintInforPage After Added");
            });
        }

        ~PageFinishModel()
        {
        }

        public void UpdateEndInfor(Views.PageFinish page)
        {
            // The page is stored first so the dispatcher-based helpers can reach it later. The
            // success image and the Finish label are defaults that the branches below may replace.
            this.mPage = page;
            FinishImage = new System.Uri("pack://Application:,,,/belsatra.Resource;component/Images/add_ok.png");
            page.PrimaryTextE = page.FindResource("Button_Finish").ToString();

            string msgid = "PageFinish_AddFailed";
            bool needPrintHeadAdjust = false;
            // The delegate is consulted only when Information asks for adjustment. If
            // MainBridge.isPrintHeadAdjust is null, the ?. yields a null bool?, which is not equal
            // to false, so no adjustment is offered. Only an explicit false return turns it on.
            if (Information.NeedPrintHeadAdjust && (MainBridge.isPrintHeadAdjust?.Invoke(Information.SerialNumber) == false))
            {
                needPrintHeadAdjust = true;
            }
            // There are three outcomes: USER_OK, USER_OK_REBOOT, and every other exit code, which
            // is treated as a failure. Each path picks its message key and wires button texts and
            // commands onto the page.
            if (Result.Exit == Models.Interfaces.RDExit.USER_OK)
            {
                msgid = "PageFinish_AddOk";
                if (needPrintHeadAdjust) //需要打印校准
                {
                    // When adjustment is needed, the success page reuses the error-area controls,
                    // and the retry/reboot button becomes the print-head adjustment button.
                    PrinterAdjustVisibility = Visibility.Visible;
                    AddErrorVisibility = Visibility.Visible;

                    page.PrimaryTextE = "Primary";

                    RetryRebootCommandTextE = page.FindResource("PageFinish_PrintHeadAdjust").ToString();
                    RetryRebootCommandE.ExecuteAction = new Action<object>(async o =>
                    {
                        // The secondary frame is cleared, the usage time recorded and the add-ok
                        // notification raised, all before the printer view is refreshed.
                        MainBridge.Seccondframe.Content = null;
                        MainBridge.updateLastUsageTime(this.Information.PrinterName);
                        MainBridge.AdddPrinterOk?.Invoke(null);

                        // Queues a Background-priority callback that ends the frame, then
                        // PushFrame runs a nested message loop until that callback fires. Work
                        // already queued at higher priority, such as layout and rendering after
                        // the frame was cleared, runs first, so the UI settles before
                        // RefreshThePrinter is called.
                        DispatcherFrame frame = new DispatcherFrame();
                        Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                            new DispatcherOperationCallback((f) =>
                            {
                                ((DispatcherFrame)f).Continue = false;
                                return null;
                            }), frame);
                        Dispatcher.PushFrame(frame);
                        // Passes "PrintHeadAdjust" rather than null, which separates this path
                        // from the plain finish path.
                        RefreshThePrinter?.Invoke("PrintHeadAdjust");
                        await BigDataProvider.BigDataInstance.RecordEvent("PrintHeadAdjustAfterAddSucceed");
                    });
                }
                else
                {
                    // With no adjustment needed, the primary button finishes and returns home. The
                    // success area is requested, though AddOKVisibility still reports Collapsed
                    // under the Russian build.
                    AddOKVisibility = Visibility.Visible;
                    page.PrimaryTextE = page.FindResource("Button_Finish").ToString();
                    page.PrimaryButtonCommandE = new DelegateCommand
                    {
                        ExecuteAction = async o =>
                        {
                            MainBridge.Seccondframe.Content = null;
                            MainBridge.updateLastUsageTime(this.Information.PrinterName);
                            MainBridge.AdddPrinterOk?.Invoke(null);

                            DispatcherFrame frame = new DispatcherFrame();
                            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                                new DispatcherOperationCallback((f) =>
                                {
                                    ((DispatcherFrame)f).Continue = false;
                                    return null;
                                }), frame);
                            Dispatcher.PushFrame(frame);
                            RefreshThePrinter?.Invoke(null);
                            await BigDataProvider.BigDataInstance.RecordEvent("GoHomeAfterAddSucceed");
                        }
                    };
                }
            }
            else if (Result.Exit == Models.Interfaces.RDExit.USER_OK_REBOOT)
            {
                // Uses the same headline as USER_OK. The need to reboot comes across through the
                // detail text chosen further down.
                msgid = "PageFinish_AddOk";
                if (needPrintHeadAdjust) //需要打印校准
                {
                    PrinterAdjustVisibility = Visibility.Visible;
                    AddErrorVisibility = Visibility.Visible;

                    page.PrimaryTextE = "Primary";

                    RetryRebootCommandTextE = page.FindResource("PageFinish_PrintHeadAdjust").ToString();
                    RetryRebootCommandE.ExecuteAction = new Action<object>(async o =>
                    {
                        MainBridge.Seccondframe.Content = null;
                        MainBridge.updateLastUsageTime(this.Information.PrinterName);

                        MainBridge.AdddPrinterOk?.Invoke(null);

                        DispatcherFrame frame = new DispatcherFrame();
                        Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                            new DispatcherOperationCallback((f) =>
                            {
                                ((DispatcherFrame)f).Continue = false;
                                return null;
                            }), frame);
                        Dispatcher.PushFrame(frame);
                        RefreshThePrinter?.Invoke("PrintHeadAdjust");
                        await BigDataProvider.BigDataInstance.RecordEvent("PrintHeadAdjustAfterAddSucceed");
                    });

                    // The adjustment takes the retry/reboot slot here, so rebooting moves to the
                    // secondary button.
                    page.SecondaryTextE = page.FindResource("Button_Reboot").ToString();
                    page.SecondaryButtonCommandE = new DelegateCommand()
                    {
                        ExecuteAction = new Action<object>(async o =>
                        {
                            await BigDataProvider.BigDataInstance.RecordEvent("RebootAfterAddSucceed");
                            // Runs the Windows shutdown command, where -r restarts, -f forces
                            // running applications to close and -t 0 means no delay. The event
                            // task is awaited before the restart is issued.
                            Common.SysCommandHelper.Exec("shutdown -r -f -t 0");
                        })
                    };
                }
                else
                {
                    AddOKVisibility = Visibility.Visible;
                    // Without adjustment, rebooting becomes the primary action and Finish the
                    // secondary one, which reverses the USER_OK layout.
                    page.PrimaryTextE = page.FindResource("Button_Reboot").ToString();
                    page.PrimaryButtonCommandE = new DelegateCommand()
                    {
                        ExecuteAction = new Action<object>(async o =>
                        {
                            await BigDataProvider.BigDataInstance.RecordEvent("RebootAfterAddSucceed");
                            Common.SysCommandHelper.Exec("shutdown -r -f -t 0");
                        })
                    };

                    page.SecondaryTextE = page.FindResource("Button_Finish").ToString();
                    page.SecondaryButtonCommandE = new DelegateCommand()
                    {
                        ExecuteAction = new Action<object>(async o =>
                        {
                            MainBridge.Seccondframe.Content = null;
                            MainBridge.updateLastUsageTime(this.Information.PrinterName);
                            MainBridge.AdddPrinterOk?.Invoke(null);

                            DispatcherFrame frame = new DispatcherFrame();
                            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                                new DispatcherOperationCallback((f) =>
                                {
                                    ((DispatcherFrame)f).Continue = false;
                                    return null;
                                }), frame);
                            Dispatcher.PushFrame(frame);
                            RefreshThePrinter?.Invoke(null);
                            await BigDataProvider.BigDataInstance.RecordEvent("PrintHeadAdjustAfterAddSucceed");
                        })
                    };
                }
            }
            else
            {
                // Every other exit code, including USER_CANCEL and RESTART_ADD, arrives here and
                // is shown as a failure with the error image.
                AddOKVisibility = Visibility.Collapsed;
                AddErrorVisibility = Visibility.Visible;
                msgid = "PageFinish_AddFailed";

                page.PrimaryTextE = "Primary";
                page.SecondaryTextE = page.FindResource("Button_SelOther").ToString();
                page.SecondaryButtonCommandE = new DelegateCommand()
                {
                    ExecuteAction = async o =>
                    {
                        // Replaces the frame content with the function-selection page so the user
                        // can pick another way.
                        MainBridge.Seccondframe.Content = new PageSelFunction();
                        await BigDataProvider.BigDataInstance.RecordEvent("ChooseOtherWayAfterAddFailed");
                    }
                };

                // USER_ERR_REBOOT puts a reboot in the retry/reboot slot. Any other failure puts a
                // retry there.
                if (Result.Exit == Models.Interfaces.RDExit.USER_ERR_REBOOT)
                {
                    msgid = "PageFinish_AddFailed";
                    RetryRebootCommandTextE = page.FindResource("Button_Reboot").ToString();
                    RetryRebootCommandE.ExecuteAction = new Action<object>(async o =>
                    {
                        await BigDataProvider.BigDataInstance.RecordEvent("RebootAfterAddFailed");
                        Common.SysCommandHelper.Exec("shutdown -r -f -t 0");
                    });
                }
                else
                {
                    RetryRebootCommandTextE = page.FindResource("Button_Retry").ToString();
                    RetryRebootCommandE.ExecuteAction = new Action<object>(async o =>
                    {
                        CsharpLog.HLog.Info("User Click Add Printer Retry!");
                        // The retry builds a fresh process page and hands it the same Information
                        // and InstallType, so the add runs again for the same printer and install
                        // type.
                        PageAddPrinterProcess processPage = new PageAddPrinterProcess();
                        MainBridge.Seccondframe.Content = processPage;
                        processPage.SetInfor(Information, InstallType);
                        await BigDataProvider.BigDataInstance.RecordEvent("RetryAfterAddFailed");
                    });
                }

                FinishImage = new System.Uri("pack://Application:,,,/belsatra.Resource;component/Images/add_error.png");
            }

            // This runs after the branches above for failures only: neither USER_OK nor
            // USER_OK_REBOOT, whose buttons were set above.
            if (Result.Exit != Models.Interfaces.RDExit.USER_OK && Result.Exit != Models.Interfaces.RDExit.USER_OK_REBOOT)
            {
                // The close button clears the secondary frame, which returns to the home view.
                page.ThirdTextE = page.FindResource("Button_Close").ToString();
                page.ThirdButtonCommandE = new DelegateCommand
                {
                    ExecuteAction = async o =>
                    {
                        MainBridge.Seccondframe.Content = null;
                        await BigDataProvider.BigDataInstance.RecordEvent("GoHomeAfterAddFailed");
                    }
                };

                page.SecondaryTextE = page.FindResource("Button_SelOther").ToString();
                page.SecondaryButtonCommandE = new DelegateCommand
                {
                    ExecuteAction = async o =>
                    {
                        MainBridge.Seccondframe.Content = new PageSelFunction();
                        await BigDataProvider.BigDataInstance.RecordEvent("ChooseOtherWayAfterAddFailed");
                    }
                };
            }

            // True for every exit code except RESTART_ADD, so a failure such as USER_ERR_REBOOT
            // still gives true.
            InstallOk = Result.Exit != Models.Interfaces.RDExit.RESTART_ADD;

            // By this point msgid is either PageFinish_AddOk or PageFinish_AddFailed. FindResource
            // throws when a key is not found, rather than returning null.
            ShowMsg = page.FindResource(msgid).ToString();
            string strDetailID = "";

            // The detail text depends on the result: success needing a reboot, failure needing a
            // reboot, or a plain failure whose wording depends on WSD versus other install types.
            // USER_OK leaves strDetailID empty, so ShowMsgDetail is not touched and keeps its
            // earlier value.
            if (Result.Exit == Models.Interfaces.RDExit.USER_OK_REBOOT)
            {
                strDetailID = "PageFinish_AddOKForRebootDetail";
            }
            else if (Result.Exit == Models.Interfaces.RDExit.USER_ERR_REBOOT)
            {
                strDetailID = "PageFinish_AddFailedForRebootDetail";
            }
            else if (Result.Exit != Models.Interfaces.RDExit.USER_OK)
            {
                // Any install type other than WSD gets the USB wording.
                if (InstallType == Types.InstallType.WSD)
                {
                    strDetailID = "PageFinish_AddFailedForWsdDetail";
                }
                else
                {
                    strDetailID = "PageFinish_AddFailedForUsbDetail";
                }
            }

            if (!string.IsNullOrEmpty(strDetailID))
            {
                ShowMsgDetail = page.FindResource(strDetailID).ToString();
            }
        }

        /// <summary>
        /// Opens a native handle for the printer. WSD installs use the IPP opener with the device
        /// name and IP, and other installs pass the configured list of driver names. Callers treat
        /// IntPtr.Zero as a failed open, and they close a nonzero handle with HiotCore.CloseHLM.
        /// </summary>
        private IntPtr OpenHiot()
        {
            IntPtr hiot = IntPtr.Zero;

            if (InstallType == Types.InstallType.WSD)
            {
                hiot = HiotCore.OpenHLMForIpp(Information.PrinterName, Information.DeviceName, Information.Ip);
            }
            else
            {
                string[] trimmedDriverNames = null;
                int driverCount = 0;
                // The setting holds one driver name per CRLF line. For example, "A\r\n  \r\n B "
                // becomes ["A", "B"] with driverCount = 2. Blank and space-only lines are dropped,
                // and the rest are trimmed.
                string[] driverNames = BelsaTraGlobal.ModleSettings.AppSettings.Settings["NotLanguageDriverNames"].Value.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                if (driverNames != null)
                {
                    trimmedDriverNames = driverNames.Where(a => !string.IsNullOrEmpty(a.Trim())).Select(a => a.Trim()).ToArray();
                    driverCount = trimmedDriverNames.Length;
                }

                hiot = HiotCore.OpenHLM(Information.PrinterName, trimmedDriverNames, driverCount);
            }
            return hiot;
        }

        /// <summary>
        /// Logs the printer's status only for results not already settled. USER_OK, USER_CANCEL and
        /// USER_ERR_REBOOT return at once, as does RESTART_ADD on a USB install. For example,
        /// RESTART_ADD on a WSD install goes on to the status query.
        /// </summary>
        public void WsdErrStatus()
        {
            IntPtr hiot = IntPtr.Zero;

            if (Result.Exit == Models.Interfaces.RDExit.USER_OK || Result.Exit == Models.Interfaces.RDExit.USER_CANCEL || Result.Exit == Models.Interfaces.RDExit.USER_ERR_REBOOT)
            {
                return;
            }

            if (Result.Exit == Models.Interfaces.RDExit.RESTART_ADD && InstallType == Types.InstallType.USB)
            {
                return;
            }

            // The native calls run on a separate thread so the caller is not blocked. The result
            // is only logged and nothing is shown to the user.
            _statusThread = new Thread(() =>
            {
                hiot = OpenHiot();
                if (hiot == IntPtr.Zero)
                {
                    HLog.Info("open hiot is error.");
                    return;
                }

                int len = 512;
                // Allocates room for 512 UTF-16 chars, which is 512 * 2 = 1024 bytes. len goes by
                // reference and is used afterwards as the reply length when the buffer is
                // converted.
                IntPtr buffer = Marshal.AllocHGlobal(len * sizeof(char));
                int ret = HiotCore.GetPrinterStatus(hiot, buffer, ref len);
                // A positive return counts as success. Zero or a negative value is logged along
                // with its code.
                if (ret > 0)
                {
                    HLog.Info(BelsaTraGlobal.IntPtr2String(buffer, len) ?? "");
                }
                else
                {
                    HLog.Info(string.Format("get status is error.{0}", ret));
                }

                // The buffer is freed and the handle closed on both outcomes. The open-failure
                // return above happens before allocation, so nothing needs releasing there.
                Marshal.FreeHGlobal(buffer);
                HiotCore.CloseHLM(ref hiot);
                hiot = IntPtr.Zero;
            });
            _statusThread.Start();
        }

        public Visibility LoadingWaitVisibility
        {
            get { return loadingWaitVisibility; }
            set
            {
                loadingWaitVisibility = value;
                RaisePropertyChanged("LoadingWaitVisibility");
            }
        }

        /// <summary>
        /// Marshals to the page's dispatcher because PrintInforPage calls this from a worker
        /// thread. BeginInvoke queues the change and returns without waiting.
        /// </summary>
        private void ShowLoading(bool isShow)
        {
            mPage.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                LoadingWaitVisibility = isShow ? Visibility.Visible : Visibility.Collapsed;
            }));
        }

        /// <summary>
        /// Shows a modal prompt built from three resource keys on the UI thread. BeginInvoke does
        /// not wait, so the calling worker thread carries on and returns while the dialog is open.
        /// </summary>
        private void ShowMsgDialog(string title_id, string msgid, string okid)
        {
            mPage.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                var win = new PromptWindow();
                PopupWindowGlobal.SetDataContent(win, title_id, msgid, okid, null);
                win.ShowDialog();
            }));
        }

        /// <summary>
        /// Runs on a worker thread. If MainBridge reports the printer already in the main list, the
        /// status, firmware and print calls go through MainBridge delegates; otherwise they go
        /// through a native handle from OpenHiot. The method refuses with a dialog when the printer
        /// is offline, in error, busy or below the required firmware, and otherwise asks the
        /// printer to print its report.
        /// </summary>
        public void PrintInforPage()
        {
            ShowLoading(true);
            bool isInMainList = false;
            // If the bridge delegate is unset, the printer counts as not in the main list and the
            // native path is used.
            if (MainBridge.Add_IsExistInMainList != null)
            {
                isInMainList = MainBridge.Add_IsExistInMainList(Information.PrinterName);
            }
            IntPtr hiot = IntPtr.Zero;
            if (!isInMainList)
            {
                hiot = OpenHiot();
            }
            // Only the native path needs a handle, so a zero handle there stops early. This return
            // comes before the buffer is allocated and before the try, so no cleanup is owed.
            if (!isInMainList && hiot == IntPtr.Zero)
            {
                ShowLoading(false);
                ShowMsgDialog("D_MsgTitle", "D_Msg2PrinterReportErr", "Button_Ok2");
                CsharpLog.HLog.Info("open hiot is null.");
                return;
            }


            // Starts as OFFLINE, so a status reply that fails to parse, or a bridge call that
            // throws, ends in the offline dialog.
            PrinterStatus status = PrinterStatus.OFFLINE;
            IntPtr buffer = IntPtr.Zero;
            int len = 512;

            buffer = Marshal.AllocHGlobal(len * sizeof(char));
            int ret = -1;
            try
            {
                if (!isInMainList)
                {
                    //状态
                    ret = HiotCore.GetPrinterStatus(hiot, buffer, ref len);
                    if (ret > 0)
                    {
                        string statusstr = BelsaTraGlobal.IntPtr2String(buffer, len);
                        CsharpLog.HLog.Info(statusstr ?? "");

                        // This is the template for the anonymous-type deserialisation. Only State
                        // is used from the reply.
                        var defualt = new { State = PrinterStatus.OFFLINE, MarkerState = "", Jobid = "", Name = "", Features = "0,1001" };
                        try
                        {
                            var j = JsonConvert.DeserializeAnonymousType(statusstr, defualt);
                            status = j.State;
                        }
                        catch (Exception e)
                        {
                            CsharpLog.HLog.Info(e.StackTrace);
                        }
                    }
                    else
                    {
                        ShowLoading(false);
                        ShowMsgDialog("D_MsgTitle", "D_Msg2PrinterReportErr", "Button_Ok2");
                        CsharpLog.HLog.Info(string.Format("get status:{0}", ret));
                        // Returns inside the try, so finally still frees the buffer, closes the
                        // handle and hides the loading indicator.
                        return;
                    }
                }
                else
                {
                    try
                    {
                        // The bridge's result is cast directly to PrinterStatus. If the call
                        // throws, status stays OFFLINE.
                        status = (PrinterStatus)MainBridge.Add_GetPrinterStatus(Information.PrinterName);
                    }
                    catch(Exception e)
                    {
                        CsharpLog.HLog.Info(e.StackTrace);
                    }
                }

                // The checks run in order: OFFLINE, then ERROR, then anything other than SLEEP or
                // IDLE counts as busy. Only SLEEP and IDLE go on to the version check.
                if (status == PrinterStatus.OFFLINE)
                {
                    ShowLoading(false);
                    ShowMsgDialog("D_MsgTitle", "D_MsgPrinterOffline", "Button_Ok2");
                    return;

                }
                if (status == PrinterStatus.ERROR)
                {
                    ShowLoading(false);
                    ShowMsgDialog("D_MsgTitle", "D_MsgPrinterError", "Button_Ok2");
                    return;

                }
                if (status != PrinterStatus.SLEEP && status != PrinterStatus.IDLE)
                {
                    ShowLoading(false);
                    ShowMsgDialog("D_MsgTitle", "D_MsgPrinterRunning", "Button_Ok2");
                    return;
                }

                ulong minVersion = 0;
                ulong fwVersion = 0;
                if (!isInMainList)
                {
                    // The status call left len at its reply's length, so it is set back to the
                    // buffer's size.
                    len = 512;
                    ret = HiotCore.GetFirmwareVersion(hiot, buffer, ref len);

                    if (ret > 0)
                    {
                        // Only the Version field of the reply is read. This deserialisation has no
                        // try of its own, so a malformed reply goes to the outer catch and shows
                        // the report-error dialog.
                        var versionTemplate = new { Version = "0.0.0_0000" };

                        string verstr = BelsaTraGlobal.IntPtr2String(buffer, len);
                        var j = JsonConvert.DeserializeAnonymousType(verstr, versionTemplate);

                        fwVersion = BelsaTraGlobal.String2Ver(j.Version);
                    }
                    else
                    {
                        CsharpLog.HLog.Info(string.Format("get status:{0}", ret));
                    }
                }
                else
                {
                    // If Add_GetFwVersion is unset, verstr is null and is passed unchanged to
                    // String2Ver.
                    var verstr = MainBridge.Add_GetFwVersion?.Invoke(Information.PrinterName);
                    fwVersion = BelsaTraGlobal.String2Ver(verstr);
                }
                // Both versions go through String2Ver so they can be compared as plain numbers.
                minVersion = BelsaTraGlobal.String2Ver(Information.PrinterReport.SuportVer);

                // A zero minimum means no version limit. A failed firmware read leaves fwVersion at
                // 0, which is below any nonzero minimum, so the report is refused.
                if (minVersion != 0 && fwVersion < minVersion)
                {
                    ShowLoading(false);
                    ShowMsgDialog("D_MsgTitle", "D_MsgPrinterNoSuportInforPage", "Button_Ok2");
                    return;

                }

                if (!isInMainList)
                {
                    // The print result is only logged. No success or failure dialog follows either
                    // way.
                    ret = HiotCore.PrintReport(hiot);
                }
                else
                {
                    ret = MainBridge.Add_PrinterReport(Information.PrinterName);
                }

                CsharpLog.HLog.Info(string.Format("PrintReport:{0}", ret));
            }
            catch (Exception e)
            {
                // Any exception from the steps above, such as a malformed version reply or a
                // throwing bridge call for printing, shows the generic report-error dialog.
                ShowLoading(false);
                ShowMsgDialog("D_MsgTitle", "D_Msg2PrinterReportErr", "Button_Ok2");
                CsharpLog.HLog.Error(e.StackTrace);
            }

            finally
            {
                // Runs on every exit from the try, including the early returns, so the buffer and
                // handle are released before the method ends. The ShowLoading(false) here may
                // repeat an earlier call, which only queues Collapsed again.
                if (buffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(buffer);
                }

                if (hiot != IntPtr.Zero)
                {
                    HiotCore.CloseHLM(ref hiot);
                }
                ShowLoading(false);
            }
        }
        /// <summary>
        /// On Windows 11 only, restarts the StiSvc service (Windows Image Acquisition), stopping it
        /// first if it is running. new TimeSpan(0, 0, 5) gives a five-second wait at each step.
        /// WaitForStatus throws a timeout exception if the state is not reached, which sends
        /// control to the catch.
        /// </summary>
        private static void RestartWIAservice4Win11()
        {
            CsharpLog.HLog.Info("RestartWIAservice4Win11");
            var os = BelsaTraGlobal.GetWindowOs();
            if (os != WindowOS.Win11)
            {
                CsharpLog.HLog.Info("Not Win11");
                return;
            }
            CsharpLog.HLog.Info("Restart WIA service for Win11");
            var wia = new ServiceController("StiSvc");
            try
            {
                if (wia.Status == ServiceControllerStatus.Running)
                {
                    wia.Stop();

                    wia.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 5));
                }
           
                wia.Start();
                wia.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 5));
                // If the service is still not running, RpcSs is started first and the start is
                // tried once more.
                if (wia.Status != ServiceControllerStatus.Running)
                {
                    StartSvc("RpcSs");
                    wia.Start();
                    wia.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 5));
                }
            }
            catch (Exception exception)
            {
                // The fallback Start and WaitForStatus sit outside any handler, so an exception
                // here reaches the caller.
                CsharpLog.HLog.Info(string.Format("catch a Exception: {0}", exception));
                wia.Start();
                wia.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 5));
            }
        }

        /// <summary>
        /// Starts a service only if it is not already running, waiting up to five seconds. On an
        /// exception it logs and tries one more start, and a failure of that start reaches the
        /// caller.
        /// </summary>
        private static void StartSvc(string svcName)
        {
            var svc = new ServiceController(svcName);
            try
            {
                if (svc.Status != ServiceControllerStatus.Running)
                {
                    svc.Start();
                    svc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 5));
                }
            }
            catch (Exception exception)
            {
                CsharpLog.HLog.Info(string.Format("catch a Exception: {0}", exception));
                svc.Start();
                svc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 5));
            }
        }
        /// <summary>
        /// Back and Exit are overridden with empty bodies, so both do nothing on this page.
        /// </summary>
        public override void Back(object parameter)
        {
        }

        public override void Exit(object parameter)
        {
        }

        /// <summary>
        /// This is the signature of RefreshThePrinter. In this class the argument is always either
        /// "PrintHeadAdjust" or null.
        /// </summary>
        public delegate void RefreshThePrinterHandler(object parm);
    }
}
