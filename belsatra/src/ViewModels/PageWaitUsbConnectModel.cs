/*
 * Drives the wait-for-USB step of printer setup. When the next command runs, it shows a loading
 * state and hands the work to a background thread, which waits for a USB device, identifies its
 * model from the VID and PID, and routes to the matching page or message. CheckUsb matches the
 * device paths, or a PnP search when there are none, against the global install and download-app
 * tables, and leaves the chosen entry in install_infor. For WSD it then reads the firmware version
 * and IP, either from the printer through HiotCore or from MainBridge, and checks them; other
 * network types go to the wired or Wi-Fi setup page. ToSearchUsb must set the page first, because
 * every UI update is posted through that page's Dispatcher.
 */
namespace belsatra.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Linq;

    using belsatra.ViewModels.Common;
    using belsatra.Models.Interfaces.Types;
    using belsatra.Models;
    using belsatra.Models.Interfaces;

    using BigDataLibrary;
    using Newtonsoft.Json;
    using System.Diagnostics;
    using System.Net;
    using CommonStylesLib.BaseControls;
    using System.Threading;

    /// <summary>
    /// Hold Modle Data associated with PageWaitUsbConnect
    /// </summary>
    internal class PageWaitUsbConnectModel : ViewModelBase
    {
        #region Proporties
        public bool IsConfirm
        {
            get
            {
                return this.isConfirm;
            }
            set
            {
                this.isConfirm = value;
                this.RaisePropertyChanged("IsConfirm");
            }
        }

        public string LoadingWaitText {
            get { return loadingWaitText; }
            set { loadingWaitText = value; RaisePropertyChanged("LoadingWaitText"); }
        }

        /// <summary>
        /// Switched between Visible and Collapsed only by ShowLoading, and always through the page
        /// dispatcher, so the change happens on the UI thread.
        /// </summary>
        public Visibility LoadingWaitVisibility {
            get { return loadingWaitVisibility; }
            set { loadingWaitVisibility = value; RaisePropertyChanged("LoadingWaitVisibility"); }
        }

        /// <summary>
        /// ShowLoading sets this to the opposite of its argument on the calling thread, so the next
        /// button is disabled while the background check runs and enabled again when
        /// ShowLoading(false) is called.
        /// </summary>
        public bool NextStep_BtnIsEnabled {
            get { return nextStep_BtnIsEnabled; }
            set { nextStep_BtnIsEnabled = value; RaisePropertyChanged("NextStep_BtnIsEnabled"); }
        }

        #endregion

        /// <summary>
        /// Replaced with a fresh instance at the start of each CheckUsb and then set to the matched
        /// table entry; NextO reads it once CheckUsb returns OK, and the InstallInformation
        /// property exposes it.
        /// </summary>
        private InstallInformation install_infor;

        /// <summary>
        /// Stave if is Confirming.
        /// </summary>
        private bool isConfirm = false;

        private string loadingWaitText = "";
        private Visibility loadingWaitVisibility = Visibility.Collapsed;
        private bool nextStep_BtnIsEnabled = true;

        /// <summary>
        /// Device interface paths read by NextO, which polls until there is at least one entry, and
        /// by CheckUsb, which treats zero, one and several entries in different ways.
        /// </summary>
        public List<string> DevicesPaths = new List<string>();
        /// <summary>
        /// can edit InstallInformation.
        /// when is true(0), can edit.  
        /// </summary>
        public System.Threading.Mutex CanEditInstallInformation = new System.Threading.Mutex();
        /// <summary>
        /// Candidate devices for CheckUsb: PnP results with backslash instance ids after
        /// SearchUdbDevice, or the DevicesPaths entries with '#' separators when more than one path
        /// is present.
        /// </summary>
        private List<USB_PNP_INFOR> pnpUsbs = new List<USB_PNP_INFOR>();
        /// <summary>
        /// Set by ToSearchUsb; its Dispatcher carries every UI update made from the worker thread,
        /// so it must be set before NextCommand runs.
        /// </summary>
        private CommonStylesLib.BaseControls.TemplatedPage page = null;
        /// <summary>
        /// Created lazily by CreateDevice and then reused by the registration, search and lookup
        /// calls.
        /// </summary>
        private IDevice device = null;
        /// <summary>
        /// -1 means no USB notification is registered; RegUsbNotify and UnRegUsbNotify keep this in
        /// step with the device registration.
        /// </summary>
        private int notify_id = -1;
        /// <summary>
        /// Passed to SearchUsbInformation as its abort event; it starts unsignalled.
        /// </summary>
        private System.Threading.ManualResetEvent ablortEvent = new System.Threading.ManualResetEvent(false);
        /// <summary>
        /// Message id handed to RegisterUsbNotify together with the window handle.
        /// </summary>
        public static uint MsgId = 0x800;

        /// <summary>
        /// Initializes a new instance of the PageWaitUsbConnectModel class.
        /// </summary>
        public PageWaitUsbConnectModel()
        {
            // The command records the start of the check through BigDataProvider, shows the
            // loading state, and runs NextO on a new thread so the blocking waits and sleeps in it
            // do not stall the UI. The record task is awaited only after the thread has started.
            this.NextCommand = new DelegateCommand()
            {
                ExecuteAction = async (o) =>
                {
                    var recordTask = BigDataProvider.BigDataInstance.RecordEvent("Begin Check USB Connect");

                    ShowLoading(true);
                    new Thread(NextO).Start(o);

                    await recordTask;
                }
            };
        }

        /// <summary>
        /// Outcome of CheckUsb. OK means exactly one supported model was found and install_infor
        /// holds it. DownApp means the model is served by a separate app described by the ref
        /// argument. MoreUsbInsert covers any mix of two or more recognized models.
        /// </summary>
        enum CheckUsbError
        {
            OK = 0,
            NoSuportUsb = 1,
            NoUsbInsert = 2,
            MoreUsbInsert = 3,
            DownApp = 4,
        }

        /// <summary>
        /// Classifies the connected devices by the VID and PID taken from their paths, joined as
        /// VID_PID to form the key into InstallDatas and NotSuport2DownApps. One path decides
        /// alone. With none, a PnP search runs for some install types. With several, each path is
        /// classified and counted; e.g. one known model plus one unknown device gives OK.
        /// </summary>
        private CheckUsbError CheckUsb(ref NotSuport2DownApp noSuport)
        {
            this.install_infor = new InstallInformation();
            bool pnpSearched = false;

            this.pnpUsbs.Clear();
            CsharpLog.HLog.Info("USB Plug in Count:" + this.DevicesPaths.Count);
            // Matches device interface paths of the form USB#VID_xxxx&PID_yyyy&..., capturing the
            // VID and PID text; each captured group stops at '_' or '&'.
            Regex re = new Regex("USB#VID_([^_&]+)&PID_([^_&]+)&");
            if (this.DevicesPaths.Count == 1)
            {
                Match m = re.Match(this.DevicesPaths[0]);
                if (!m.Success)
                {
                    return CheckUsbError.NoSuportUsb;
                }

                // Download-app models are checked before install data, so a tag present in both
                // tables yields DownApp.
                string tag = m.Groups[1].Value + "_" + m.Groups[2].Value;
                if (BelsaTraGlobal.NotSuport2DownApps.ContainsKey(tag))
                {
                    noSuport = BelsaTraGlobal.NotSuport2DownApps[tag];
                    return CheckUsbError.DownApp;
                }
                
                // A tag in neither table means the single device is not a supported model.
                if (!BelsaTraGlobal.InstallDatas.ContainsKey(tag))
                {
                    return CheckUsbError.NoSuportUsb;
                }

                install_infor = BelsaTraGlobal.InstallDatas[tag];
                // The single-path case stores the raw path as InstanceId and asks device for the
                // container id, so it relies on device having been created earlier by RegUsbNotify
                // or a search.
                install_infor.InstanceId = this.DevicesPaths[0];
                install_infor.ContainerId = device.GetContainerIdByDeviceInstanceFace(install_infor.InstanceId);

                return CheckUsbError.OK;
            }
            else if (this.DevicesPaths.Count == 0) //查询PNP真实设备
            {
                // The double negation reduces to: install type is Wired, DistributionNetwork or
                // WSD. For any other type no search runs, pnpUsbs stays empty and the result is
                // NoUsbInsert.
                if (!(InstallType != Types.InstallType.Wired && InstallType != Types.InstallType.DistributionNetwork)
                    || InstallType == Types.InstallType.WSD)
                {
                    pnpSearched = true;
                    this.SearchUdbDevice();
                }
                
                // This also covers a search that could not create the device, since
                // SearchUdbDevice leaves pnpUsbs cleared in that case.
                if (this.pnpUsbs.Count == 0)
                {
                    return CheckUsbError.NoUsbInsert;
                }

                // PnP instance ids use backslashes, as in USB\VID_xxxx&PID_yyyy\..., so the loop
                // below needs this second pattern instead of the interface-path one.
                re = new Regex(@"USB\\VID_([^_&]+)&PID_([^_&]+)\\");
            }
            else  
            {
                // With two or more paths, each path becomes a candidate carrying only its
                // InstanceId, so ContainerId stays unset here; the non-USB branch of NextO looks
                // it up when it is empty.
                foreach (var item in this.DevicesPaths)
                {
                    this.pnpUsbs.Add(new USB_PNP_INFOR()
                    {
                        InstanceId = item
                    });
                }
            }

            // The hash sets collapse candidates that compare equal under the entry types'
            // equality, so two matches yielding an equal table entry count once.
            HashSet<InstallInformation> supports = new HashSet<InstallInformation>();
            HashSet<NotSuport2DownApp> notsuports = new HashSet<NotSuport2DownApp>();
            int noSuportCount = 0;
            // Each matching candidate lands in one bucket: supported model, download-app model or
            // unknown. Paths that do not match the pattern are skipped and counted nowhere.
            foreach (var item in this.pnpUsbs)
            {
                Match m = re.Match(item.InstanceId);
                if (!m.Success)
                {
                    continue;
                }

                string tag = m.Groups[1].Value + "_" + m.Groups[2].Value;
                if (BelsaTraGlobal.InstallDatas.ContainsKey(tag))
                {
                    CsharpLog.HLog.Info("Add to Support:" + item.InstanceId);
                    var supportInfo = BelsaTraGlobal.InstallDatas[tag];
                    // Backslashes become '#' so the stored id uses the same separator as the
                    // device interface paths.
                    supportInfo.InstanceId = item.InstanceId.Replace(@"\", "#");
                    supportInfo.ContainerId = item.ContainerId;
                    supports.Add(supportInfo);
                }
                else if (BelsaTraGlobal.NotSuport2DownApps.ContainsKey(tag))
                {
                    CsharpLog.HLog.Info("NotSuport2DownApps:" + item.InstanceId);
                    notsuports.Add(BelsaTraGlobal.NotSuport2DownApps[tag]);
                }
                else
                {
                    noSuportCount++;
                }
                
                
            }

            // Any two recognized models of either kind mean extras are plugged in; e.g. one
            // supported plus one download-app device gives MoreUsbInsert, while one supported plus
            // any number of unknown devices passes.
            if (supports.Count >= 2 || notsuports.Count >= 2 || (supports.Count > 0 && notsuports.Count > 0))
            {
                return CheckUsbError.MoreUsbInsert;
            }

            if (notsuports.Count > 0)
            {
                noSuport = notsuports.FirstOrDefault();
                return CheckUsbError.DownApp;
            }

            if (supports.Count == 1)
            {
                this.install_infor = supports.FirstOrDefault();
                return CheckUsbError.OK;
            }

            // Unknown devices yield NoSuportUsb only when they came from DevicesPaths; after a PnP
            // search, finding only unknown composite devices is reported as no USB inserted.
            if (noSuportCount > 0 && !pnpSearched)
            {
                return CheckUsbError.NoSuportUsb;
            }

            return CheckUsbError.NoUsbInsert;
        }


        /// <summary>
        /// get InstallInformation after click next.
        /// </summary>
        public InstallInformation InstallInformation
        {
            get
            {
                return this.install_infor;
            }

            set
            {
                // This sets the same field that CheckUsb overwrites at its start, so a value set
                // here is replaced by the next check.
                this.install_infor = value;
            }
        }

        /// <summary>
        /// Returns true once a device object exists, creating it through BelsaTraGlobal.Install on
        /// the first call; a failed creation leaves device null, so the next call tries again.
        /// </summary>
        bool CreateDevice()
        {
            if (this.device == null)
            {
                device = BelsaTraGlobal.Install.CreateDevice();
            }

            return this.device != null;
        }
        

        /// <summary>
        /// Registers the window for USB notifications with MsgId, first dropping any earlier
        /// registration so at most one id is held; if the device cannot be created it only logs.
        /// </summary>
        public void RegUsbNotify(IntPtr hwnd)
        {
            if (!this.CreateDevice())
            {
                CsharpLog.HLog.Error("create device is error.");
                return;
            }
            
            if (notify_id != -1)
            {
                device?.UnRegisterUsbNotify(notify_id);
            }

            notify_id = device.RegisterUsbNotify(hwnd, MsgId);
        }
        /// <summary>
        /// With nothing registered, this does nothing beyond keeping notify_id at -1.
        /// </summary>
        public void UnRegUsbNotify()
        {
            if (notify_id != -1)
            {
                device?.UnRegisterUsbNotify(notify_id);
            }
            notify_id = -1;

        }
       

        /// <summary>
        /// Reads the Caption of the first Win32_OperatingSystem object through WMI and maps it by
        /// substring: Windows 10 and Windows 11 to their own values, Windows 8 or 8.1 to Win8, and
        /// every other caption, server editions included, to Win7.
        /// </summary>
        private Types.WindowOS GetWindowOs()
        {
            string queryString = "SELECT * FROM Win32_OperatingSystem";
            System.Management.ManagementObjectSearcher search = new System.Management.ManagementObjectSearcher(queryString);
            System.Management.ManagementObject mobj = search.Get().Cast<System.Management.ManagementObject>().FirstOrDefault();
            string windowsName = mobj.Properties["Caption"].Value.ToString();
            string version = mobj.Properties["Version"].Value.ToString();

            Types.WindowOS os;
            if (windowsName.Contains("Windows 10"))
            {
                os = Types.WindowOS.Win10;
            }
            else if (windowsName.Contains("Windows 11"))
            {
                os = Types.WindowOS.Win11;
            }
            else if (windowsName.Contains("Windows 8.1") || windowsName.Contains("Windows 8"))
            {
                os = Types.WindowOS.Win8;
            }
            else
            {
                os = Types.WindowOS.Win7;
            }

            return os;
        }

        /// <summary>
        /// Clears pnpUsbs and refills it from the device search; if the device cannot be created,
        /// the list stays empty.
        /// </summary>
        private void SearchUdbDevice()
        {
            CsharpLog.HLog.Debug("Start Search Udb Device");
            pnpUsbs.Clear();
            if (!this.CreateDevice())
            {
                CsharpLog.HLog.Error("create device is error.");
                return;
            }
            // The callback returns true for every entry and keeps only those whose instance id
            // contains VID in any case. The search also gets ablortEvent and a limit of 30000.
            device.SearchUsbInformation((_infor) =>
            {
                // 查找 VID usbccgp 的设备
                if (_infor.InstanceId.ToUpper().IndexOf("VID") == -1
                    || _infor.DeviceService.Trim().ToLower() != "usbccgp")
                {
                    return true;
                }

                this.pnpUsbs.Add(_infor);

                CsharpLog.HLog.Info(_infor.InstanceId + "\t--\t" + _infor.Parent);
                return true;


            }, ablortEvent, 30000, false);
            CsharpLog.HLog.Debug("End Search Udb Device");
        }

        #region E
        /// <summary>
        /// Only stores the page; no search starts here, and the other methods post their UI work to
        /// the stored page's Dispatcher.
        /// </summary>
        public void ToSearchUsb(TemplatedPage _page)
        {
            this.page = _page;
        }

        /// <summary>
        /// The button state changes on the caller's thread, while the overlay visibility is posted
        /// to the UI thread. BeginInvoke returns at once, so the worker keeps going without waiting
        /// for the change.
        /// </summary>
        void ShowLoading(bool isShow)
        {
            NextStep_BtnIsEnabled = !isShow;
            page.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                LoadingWaitVisibility = isShow ? Visibility.Visible : Visibility.Collapsed;
            }));
        }
        /// <summary>
        /// Posts a modal prompt built from three resource keys; because it is posted, the worker
        /// moves on before the user closes it.
        /// </summary>
        void ShowMsg(string title_id, string msgid, string okid)
        {
            page.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                var prompt = new CommonStylesLib.MsgWindows.PromptWindow();

                belsatra.Views.CustomWindows.PopupWindowGlobal.SetDataContent(prompt,
                    title_id, msgid, okid, null);

                prompt.ShowDialog();
            }));
        }
        /// <summary>
        /// Same pattern as ShowMsg, but with the warning window style.
        /// </summary>
        void ShowWarningMsg(string title_id, string msgid, string okid)
        {
            page.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                var warning = new CommonStylesLib.MsgWindows.WarningWindow();

                belsatra.Views.CustomWindows.PopupWindowGlobal.SetDataContent(warning,
                    title_id, msgid, okid, null);

                warning.ShowDialog();
            }));
        }
        /// <summary>
        /// After the prompt closes, builds the manual selection page set to the IP path and shows
        /// it, unless MainBridge.RussianVersion is set, in which case the current page stays.
        /// </summary>
        void ShowNoSuportUsbGetIp()
        {
            page.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                var prompt = new CommonStylesLib.MsgWindows.PromptWindow();

                belsatra.Views.CustomWindows.PopupWindowGlobal.SetDataContent(prompt,
                    "D_MsgTitle", "D_Msg_NoSuportUsbGetIp", "Button_Ok4", null);
                

                prompt.ShowDialog();

                if (!MainBridge.RussianVersion)
                {
                    var manual = new belsatra.Views.PageManualSelFun();
                    manual.SetType(PageManualSelFunModel.SelType.Ip);
                    MainBridge.Seccondframe.Content = manual;
                }
            }));
        }


        /// <summary>
        /// Background body of NextCommand. It waits up to 55 × 200 ms = 11 s for a device path,
        /// then takes CanEditInstallInformation until the finally block, holding off other code
        /// waiting on that mutex while the check runs. Results other than OK show a message; OK
        /// continues by install type.
        /// </summary>
        private void NextO(object o)
        {
            try
            {
                CsharpLog.HLog.Info("Click Next");
                CsharpLog.HLog.Info("Wait for the USB to plug in...");
                
                // The loop stops as soon as DevicesPaths has an entry; if none arrives it still
                // goes on, and CheckUsb then decides from a PnP search.
                for (int i = 0; i < 55; i++)
                {
                    if (DevicesPaths.Count > 0)
                    {
                        CsharpLog.HLog.Info("USB plug in");
                        break;
                    }

                    System.Threading.Thread.Sleep(200);
                }
                // A Mutex is owned by the thread that acquires it; the ReleaseMutex in the finally
                // block runs on this same thread, as Mutex requires.
                CanEditInstallInformation.WaitOne();

                // Filled in by CheckUsb only when it returns DownApp.
                NotSuport2DownApp noSuport = default(NotSuport2DownApp);
                CheckUsbError checkResult = CheckUsb(ref noSuport);
                
                if (checkResult == CheckUsbError.NoUsbInsert)//no usb insert
                {
                    CsharpLog.HLog.Info("no usb insert.");
                    ShowLoading(false);

                    ShowWarningMsg("D_MsgTitle_NoUsbInsert", "D_Msg_NoUsbInsert", "Button_Ok2");
                }
                else if (checkResult == CheckUsbError.NoSuportUsb)//any other moel
                {
                    CsharpLog.HLog.Info("no suport usb.");
                    ShowLoading(false);

                    ShowMsg("D_MsgTitle", "D_Msg_NoSuportUsb", "Button_Ok2");
                }
                else if (checkResult == CheckUsbError.MoreUsbInsert)
                {
                    CsharpLog.HLog.Info("more usb insert.");
                    ShowLoading(false);

                    ShowWarningMsg("D_MsgTitle_MoreUsbInsert", "D_Msg_MoreUsbInsert", "Button_Ok2");
                }
                else if (checkResult == CheckUsbError.DownApp)
                {
                    ShowLoading(false);
                    // Formats the model name into a resource string. When the user picks the
                    // download button (dialog result true), the app URL is opened with
                    // Process.Start, and failures there are only logged.
                    page.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        var opWin = new CommonStylesLib.MsgWindows.WarningWindow();
                        string content = opWin.FindResource("PageWaitUsbConnect_AppNoSouportText") as string;
                        string text = string.Format(content, noSuport.ModelName);
                        belsatra.Views.CustomWindows.PopupWindowGlobal.SetDataContent(opWin,
                            "PageWaitUsbConnect_AppNoSouport", text, "Btn_DownApp", "Btn_Close");

                        if (opWin.ShowDialog().Value)
                        {
                            try
                            {
                                Process.Start(noSuport.AppUrl);
                            }
                            catch (Exception ex)
                            {
                                CsharpLog.HLog.Info("Catch an Exception with message:" + ex.Message);
                            }
                        }
                    }));
                }
                else if (this.InstallType == Types.InstallType.USB)
                {
                    // A plain USB install needs no network data, so the matched install_infor goes
                    // straight to the add-printer page.
                    CsharpLog.HLog.Info("to add usb printer.");
                    ShowLoading(false);
                    page.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        var add_page = new belsatra.Views.PageAddPrinterProcess();
                        MainBridge.Seccondframe.Content = add_page;

                        add_page.SetInfor(this.install_infor, Types.InstallType.USB);
                    }));

                }
                else
                {
                    // All remaining install types first need the Windows printer name for the
                    // matched device.
                    CsharpLog.HLog.Info("devname:" + install_infor.DeviceName + "\t id:" + install_infor.InstanceId);

                    string printerName = "";
                    int res_counter = 30;

                    // The number of one-second attempts comes from the CheckResultTimeout app
                    // setting, with 30 passed as the default; e.g. a value of 10 gives up after
                    // about 10 s.
                    res_counter = BelsaTraGlobal.getAppSettingIntVal("CheckResultTimeout", res_counter);

		            for (int i = 0; i < res_counter; ++i)
                    {
                        // The container id may be missing, either from several paths or from a
                        // failed lookup, so it is retried on each pass.
                        if (string.IsNullOrEmpty(this.install_infor.ContainerId))
                        {
                            install_infor.ContainerId = device.GetContainerIdByDeviceInstanceFace(install_infor.InstanceId);

                        }

                        // The lookup by container id comes first, and the lookup by device name
                        // and instance id is the fallback; the loop ends on the first non-empty
                        // name.
                        printerName = belsatra.Models.SystemInfo.GetPrinterNameByContainerId(this.install_infor.ContainerId);
                        if (string.IsNullOrEmpty(printerName))
                        {
                            printerName = BelsaTraGlobal.Install.GetPrinterName(install_infor.DeviceName, install_infor.InstanceId);
                        }
                        if (!string.IsNullOrEmpty(printerName))
                        {
                            break;
                        }

                        System.Threading.Thread.Sleep(1000);
                    }

                    CsharpLog.HLog.Info("printer name:" + printerName);

                    // WSD setup needs the printer's IP. The model must declare IP support and a
                    // printer name must exist; then the firmware version and IP are read and
                    // checked before moving to the add-printer page.
                    if (InstallType == Types.InstallType.WSD)
                    {
                        // A model with no IpAddress data, or one marked as not supporting it, is
                        // sent to manual IP selection instead.
                        if (this.install_infor.IpAddress == null || !this.install_infor.IpAddress.IsSuport)
                        {
                            CsharpLog.HLog.Info("not suport get ip.");
                            ShowLoading(false);

                            ShowNoSuportUsbGetIp();
                            return;
                        }

                        if (string.IsNullOrEmpty(printerName))
                        {
                            CsharpLog.HLog.Info("get printer name is err.");
                            ShowLoading(false);

                            page.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                            {
                                var warning = new CommonStylesLib.MsgWindows.WarningWindow();

                                belsatra.Views.CustomWindows.PopupWindowGlobal.SetDataContent(warning,
                                    "D_MsgTitle_NoPrinter", "D_MsgNoPrinter", "Button_Ok4", null);
                                warning.ShowDialog();
                                //返回云下载选择页面
                                var sel_page = new belsatra.Views.PageSelFunction();
                                sel_page.SetInstallType(Types.InstallType.USB);
                                MainBridge.Seccondframe.Content = sel_page;
                            }));

                            return;
                        }

                        IntPtr hiot = IntPtr.Zero;
                        bool has_added = false;
                        // When MainBridge reports the printer already in its main list, the
                        // version and IP are requested from MainBridge instead of opening the
                        // printer directly.
                        if (MainBridge.Add_IsExistInMainList != null)
                        {
                            has_added = MainBridge.Add_IsExistInMainList(printerName);
                        }
                        if (!has_added)
                        {
                            string[] drivernames = null;
                            int driverCount = 0;
                            // Driver names come from the NotLanguageDriverNames setting, one per
                            // line; blank and whitespace-only lines are dropped, and each name is
                            // trimmed before being passed to OpenHLM with the count.
                            var notLanguageDriverNames = BelsaTraGlobal.ModleSettings.AppSettings.Settings["NotLanguageDriverNames"].Value
                                .Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                            if (notLanguageDriverNames != null)
                            {
                                drivernames = notLanguageDriverNames.Where(a =>
                                {
                                    return !string.IsNullOrEmpty(a.Trim());

                                }).Select(a =>
                                {
                                    return a.Trim();

                                }).ToArray();
                                driverCount = drivernames.Length;
                            }

                            // Up to 7 attempts with a 2 s sleep after each failure, so up to 7 × 2
                            // s = 14 s of sleep when every attempt fails.
                            for (int i = 0; i < 7; i++)
                            {
                                hiot = Models.Core.HiotCore.OpenHLM(printerName, drivernames, driverCount);
                                if (hiot != IntPtr.Zero)
                                {
                                    break;
                                }

                                Thread.Sleep(2000);
                            }
                        }

                        string ip = "";
                        WSD_PNP_INFOR_1 inforWsd = new WSD_PNP_INFOR_1();
                        IntPtr buf = IntPtr.Zero;
                        try
                        {
                            // Returning here still runs the finally block below, which frees buf.
                            if (!has_added && hiot == IntPtr.Zero)
                            {
                                CsharpLog.HLog.Info("open hiot is error.");
                                ShowLoading(false);
                                page.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                {
                                    var warning = new CommonStylesLib.MsgWindows.WarningWindow();

                                    belsatra.Views.CustomWindows.PopupWindowGlobal.SetDataContent(warning,
                                        "D_MsgNoFWVersionTitle", "D_MsgNoFWVersionMsg", "Button_Ok2", null);


                                    warning.ShowDialog();
                                }));

                                return;
                            }
                            int ret = 0;
                            ulong ver = 0;

                            int count = 0;
                            int bufsize = 512;
                            // buf holds 1024 bytes (512 × 2) and is reused for both the version
                            // and the IP reply; bufsize is passed by reference and then used as
                            // the length given to IntPtr2String.
                            buf = System.Runtime.InteropServices.Marshal.AllocHGlobal(bufsize * 2);
                            if (!has_added)
                            {
                                // Success sets count to 5 to leave the loop; each failure adds one
                                // and waits 500 ms, so at most 3 calls are made.
                                do
                                {
                                    ret = Models.Core.HiotCore.GetFirmwareVersion(hiot, buf, ref bufsize);
                                    if (ret > 0)
                                    {
                                        // The reply is JSON with a Version string; the anonymous
                                        // object only gives DeserializeAnonymousType the shape,
                                        // and String2Ver turns the text into the number compared
                                        // below with the supported version.
                                        var def = new { Version = "0.0.0_0000" };
                                        string json = BelsaTraGlobal.IntPtr2String(buf, bufsize);
                                        var result = JsonConvert.DeserializeAnonymousType(json, def);
                                        ver = BelsaTraGlobal.String2Ver(result.Version);
                                        count = 5;
                                    }
                                    else
                                    {
                                        count++;
                                        Thread.Sleep(500);
                                        CsharpLog.HLog.Info(string.Format("GetFirmwareVersion error.{0}", ret));
                                    }

                                } while (count < 3);
                            }
                            else
                            {
                                int count2 = 0;
                                // Polls MainBridge up to 22 times, 1 s apart; a non-zero version
                                // sets ret to 1, which ends the loop and also lets the later ret
                                // checks pass.
                                while (count2 < 22 && (ret <= 0 || ver == 0))
                                {
                                    string versionText = MainBridge.Add_GetFwVersion?.Invoke(printerName);
                                    ver = BelsaTraGlobal.String2Ver(versionText);
                                    if (ver != 0)
                                    {
                                        ret = 1;
                                        CsharpLog.HLog.Info(string.Format("GetFirmwareVersion error.{0}+{1}", count2, versionText));
                                    }

                                    count2++;
                                    Thread.Sleep(1000);
                                }
                            }
                            if (ret <= 0 || ver == 0)
                            {
                                ShowLoading(false);
                                CsharpLog.HLog.Info("Cannot GetFirmwareVersion");
                                page.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                {
                                    var warning = new CommonStylesLib.MsgWindows.WarningWindow();

                                    belsatra.Views.CustomWindows.PopupWindowGlobal.SetDataContent(warning,
                                        "D_MsgNoFWVersionTitle", "D_MsgNoFWVersionMsg", "Button_Ok2", null);
                                    warning.ShowDialog();
                                }));

                                return;
                            }

                            // A supported version of 0, or firmware below it, both count as
                            // unsupported and lead to the manual IP path.
                            ulong suppVer = BelsaTraGlobal.String2Ver(install_infor.IpAddress.SuportVer);
                            if (suppVer == 0 || ver < suppVer)
                            {
                                CsharpLog.HLog.Info(string.Format("not suport.suport ver:{0}\t cur ver:{1}", suppVer, ver));

                                // The handle is closed and zeroed here so the finally block does
                                // not close it a second time.
                                Models.Core.HiotCore.CloseHLM(ref hiot);
                                hiot = IntPtr.Zero;

                                ShowLoading(false);
                                ShowNoSuportUsbGetIp();
                                return;
                            }
                            if (!has_added)
                            {
                                count = 0;
                                do
                                {
                                    // bufsize is reset before each call because the previous call
                                    // can change it through the reference.
                                    bufsize = 512;
                                    ret = Models.Core.HiotCore.GetPrinterIp(hiot, buf, ref bufsize, false);
                                    ip = "";
                                    if (ret > 0)
                                    {
                                        var def = new { Ip = "", Type = 1 };
                                        string json = BelsaTraGlobal.IntPtr2String(buf, bufsize);
                                        CsharpLog.HLog.Info("printer id:" + json);
                                        var result = JsonConvert.DeserializeAnonymousType(json, def);
                                        ip = result.Ip;
                                        System.Net.IPAddress iPAddress = null;
                                        // An Ip field that does not parse as an IP address is
                                        // treated as no IP.
                                        if (!System.Net.IPAddress.TryParse(result.Ip, out iPAddress))
                                        {
                                            ip = "";
                                        }
                                        count = 5;
                                    }
                                    else
                                    {
                                        count++;
                                        CsharpLog.HLog.Info(string.Format("GetPrinterIp error.{0}", ret));
                                        Thread.Sleep(500);
                                    }

                                } while (count < 3);

                                Models.Core.HiotCore.CloseHLM(ref hiot);
                                hiot = IntPtr.Zero;
                            }
                            else
                            {
                                int count2 = 0;
                                // Polls MainBridge up to 22 times, 1 s apart, until it returns
                                // text that parses as an IP address; a null or invalid reply
                                // becomes empty and the loop continues.
                                while(count2 < 22 && string.IsNullOrEmpty(ip))
                                {
                                    ip = MainBridge.Add_GetPrinterIp?.Invoke(printerName);
                                    System.Net.IPAddress iPAddress = null;
                                    if (!System.Net.IPAddress.TryParse(ip, out iPAddress))
                                    {
                                        ip = "";
                                    }

                                    count2++;
                                    System.Threading.Thread.Sleep(1000);
                                }
                                
                            }

                            CsharpLog.HLog.Info("GetPrinterIp:" + ip + ".Next, check if it is correct.");
                            /*
                             * 根据Ip查询设备信息.
                             * 如果无法查询到，认为获取到的Ip是错误的.
                             */
                            bool res = device.GetWsdPnpInfor1(ip, ref inforWsd);

                            // Loading is hidden before either outcome below is shown.
                            ShowLoading(false);


                            // Here ret is the last GetPrinterIp result for a directly opened
                            // printer, or 1 from the firmware step when MainBridge supplied the
                            // data.
                            if (ret <= 0 || string.IsNullOrEmpty(ip) || res == false
                                || string.IsNullOrEmpty( inforWsd.GlobalIdentity))
                            {
                                CsharpLog.HLog.Info("not ip or error.");
                                page.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                {
                                    
                                    // The title and button text come from application resources;
                                    // createWindowM receives an empty content string before
                                    // FindWsdFailed is shown modally.
                                    var failed = new belsatra.Views.FindWsdFailed();
                                    string title = Application.Current.Resources["D_MsgTitle_NoWsdPrinter"] as string;
                                    string content = "";
                                    string okContent = Application.Current.Resources["Btn_Know"] as string;
                                    CommonStylesLib.Common.MsgWindowManager.createWindowM(title, content, okContent, null);
                                    failed.ShowDialog();
                                }));

                                return;
                            }

                        }
                        catch (Exception ex)
                        {
                            // An exception here only logs and hides the loading state; the finally
                            // block still frees buf and closes an open handle, and the outer
                            // finally releases the mutex.
                            CsharpLog.HLog.Info(ex.StackTrace);
                            ShowLoading(false);
                            return;
                        }
                        finally
                        {
                            // Every way out frees the buffer and closes a handle still open.
                            System.Runtime.InteropServices.Marshal.FreeHGlobal(buf);
                            if (hiot != IntPtr.Zero)
                            {
                                Models.Core.HiotCore.CloseHLM(ref hiot);
                            }
                        }
                        
                        // Reached only once the IP and WSD identity are confirmed. install_infor
                        // gets the IP, the direct-WSD flag and the global identity on the UI
                        // thread before it is passed to the add-printer page.
                        page.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                        {
                            CsharpLog.HLog.Info("to add pritner use ip.");
                            var add_page = new belsatra.Views.PageAddPrinterProcess();
                            MainBridge.Seccondframe.Content = add_page;
                            install_infor.Ip = ip;
                            install_infor.IsWsdDirect = true;
                            install_infor.GlobalIdentity = inforWsd.GlobalIdentity;


                            add_page.SetInfor(install_infor, Types.InstallType.WSD);
                        }));
                        return;
                    }

                    // Network setup over USB requires the model's USBConfigWireless flag;
                    // otherwise a warning is shown, and if the user accepts it the second frame is
                    // cleared.
                    if (!this.install_infor.USBConfigWireless )
                    {
                        CsharpLog.HLog.Info("not suport usb config wifi.");
                        ShowLoading(false);

                        page.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                        {
                            var warning = new CommonStylesLib.MsgWindows.WarningWindow();

                            belsatra.Views.CustomWindows.PopupWindowGlobal.SetDataContent(warning,
                                "USBConnect_NotSupportUSBConnect", "USBConnect_CurrentPrinterHasnotSupportConfigNetwork", "Button_2HomeTips", null);
                            if (warning.ShowDialog().Value)
                            {
                                MainBridge.Seccondframe.Content = null;
                            }
                        }));

                        return;
                    }
                    

                    // Without a printer name, the user is warned and returned to the function
                    // selection page set to USB.
                    if (string.IsNullOrEmpty(printerName))
                    {
                        CsharpLog.HLog.Info("get printer name is err.");
                        ShowLoading(false);

                        page.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                        {
                            var warning = new CommonStylesLib.MsgWindows.WarningWindow();

                            belsatra.Views.CustomWindows.PopupWindowGlobal.SetDataContent(warning,
                                "D_MsgTitle_NoPrinter", "D_MsgNoPrinter", "Button_Ok4", null);
                            warning.ShowDialog();
                            //返回云下载选择页面
                            var sel_page = new belsatra.Views.PageSelFunction();
                            sel_page.SetInstallType(Types.InstallType.USB);
                            MainBridge.Seccondframe.Content = sel_page;

                        }));
                        return;
                    }

                    CsharpLog.HLog.Info("show set wifi.");
                    page.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        // Wired goes to the wired network page; any other type reaching here goes
                        // to the Wi-Fi selection page, and both pages are given the printer name.
                        if (InstallType == Types.InstallType.Wired)
                        {
                            var wried_page = new belsatra.Views.SetWiredNetwork();
                            wried_page.SetPrinterName(printerName);
                            this.ShowLoading(false);
                            MainBridge.Seccondframe.Content = wried_page;
                        }
                        else
                        {
                            var wifi_page = new belsatra.Views.SelectWifiPage(printerName);
                            this.ShowLoading(false);
                            MainBridge.Seccondframe.Content = wifi_page;
                        }
                    }));

                }
            }
            catch (Exception e)
            {
                // Any exception in the check hides the loading state and only logs the stack
                // trace; no message is shown.
                ShowLoading(false);
                CsharpLog.HLog.Info(e.StackTrace);
            }
            finally
            {
                // Releases CanEditInstallInformation on the early returns as well as at the normal
                // end.
                CanEditInstallInformation.ReleaseMutex();
            }

        }

        /// <summary>
        /// Sets MainBridge.AllowBack before navigating, then steps the second frame back only when
        /// it has a previous entry.
        /// </summary>
        public override void Back(object parameter)
        {
            MainBridge.AllowBack = true;

            if (MainBridge.Seccondframe.CanGoBack)
            {
                MainBridge.Seccondframe.GoBack();
            }
        }

        /// <summary>
        /// Asks for confirmation; only a true result clears the second frame, while cancel or a
        /// dialog closed without a choice leaves it as it is.
        /// </summary>
        public override void Exit(object parameter)
        {
            var oparetWindow = new CommonStylesLib.MsgWindows.PromptWindow();

            belsatra.Views.CustomWindows.PopupWindowGlobal.SetDataContent(oparetWindow,
                "D_MsgExitTitle", "D_MsgExitCommonContent", "Button_Ok", "Button_CancelTips");

            bool? res = oparetWindow.ShowDialog();
            if (res == true)
            {
                MainBridge.Seccondframe.Content = null;
            }
        }
        #endregion

    }
}
