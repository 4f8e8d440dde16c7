/*
 * Lists network printers that can be added and drives the search for them. SearchCommand creates
 * the device once and, for WSD installs, starts toSearch on a new thread. toSearch takes a
 * snapshot of the printers already installed and runs discovery, posting each known, new,
 * not-yet-installed printer into WsdDevicesList on the UI dispatcher. The SearchStatus setter
 * turns each search state into status text and tip visibility. NextCommand and Back call endSearch
 * before leaving, which signals the abort event and clears the continue flag so discovery stops.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Threading;
using belsatra.Models.Interfaces.Types;
using System.Collections.Generic;
using belsatra.Types;
using belsatra.ViewModels.Common;
using belsatra.Models.Interfaces;
using belsatra.Views;
using belsatra.Models.Core;
using System.Linq;
using belsatra.Models;
using belsatra.Views.CustomWindows;
using BigDataLibrary;
using CsharpLog;
using System.Runtime.CompilerServices;
using CommonStylesLib.MsgWindows;
namespace belsatra.ViewModels
{
    /// <summary>
    /// View model for the screen that lists web-services printers found on the network. A search
    /// runs on its own thread, and every list or status change it makes is marshalled back to the
    /// dispatcher of SearchDeivcePage.CurrentPage.
    /// </summary>
    public class PageListPrinterModel : ViewModelBase
    {
        /// <summary>
        /// Backing list for WsdDevicesList. toSearch clears and fills it only on the dispatcher,
        /// and reads its count on the worker thread after an empty Invoke.
        /// </summary>
        ObservableCollection<WsdDeviceInforViewModel> wsd_devices_List = new ObservableCollection<WsdDeviceInforViewModel>();

        /// <summary>
        /// toSearch and NextCommand use the field, so a collection assigned here is the one the
        /// next search clears and fills.
        /// </summary>
        public ObservableCollection<WsdDeviceInforViewModel> WsdDevicesList
        {
            get
            {
                return wsd_devices_List;
            }
            set
            {
                wsd_devices_List = value;
                RaisePropertyChanged("WsdDevicesList");
            }
        }

        private WsdDeviceInforViewModel _selWsd = null;
        public WsdDeviceInforViewModel SelectDevice
        {
            get
            {
                return _selWsd;
            }
            set
            {
                _selWsd = value;
                RaisePropertyChanged("SelectDevice");
            }
        }

        /// <summary>
        /// Created by SearchCommand on its first run and reused by later searches; while it is
        /// null, toSearch ends with SearchNoData.
        /// </summary>
        IDevice device = null;
        /// <summary>
        /// Returned from every discovery callback; endSearch clears it so the next result ends
        /// discovery, and toSearch sets it true again before each WSD search.
        /// </summary>
        bool _to_continue_search = true;
        /// <summary>
        /// Thread of the latest search started by SearchCommand; endSearch checks only this one.
        /// </summary>
        Thread threadSearch = null;
        Visibility errorTipVisibility;
        public Visibility ErrorTipVisibility
        {
            get
            {
                return errorTipVisibility;
            }
            set
            {
                errorTipVisibility = value;
                RaisePropertyChanged("ErrorTipVisibility");
            }
        }
        Visibility succeedTipVisibility;
        public Visibility SucceedTipVisibility
        {
            get
            {
                return succeedTipVisibility;
            }
            set
            {
                succeedTipVisibility = value;
                RaisePropertyChanged("SucceedTipVisibility");
            }
        }
        /// <summary>
        /// Read by ReserchButtonVisibility and SearchStatusVisibility; it is written through the
        /// SearchStatus property so their change notifications fire.
        /// </summary>
        SearchStatus searchStatus = SearchStatus.Normal;
        Visibility _failed_visibility = Visibility.Visible;
        bool searching=true;
        public bool Searching
        {
            get
            {
                return searching;
            }
            set
            {
                searching = value;
                RaisePropertyChanged("Searching");
            }
        }
        string statusMsg;
        public string StatusMsg
        {
            get
            {
                return statusMsg;
            }
            set
            {
                statusMsg = value;
                RaisePropertyChanged("StatusMsg");
            }
        }

        string manualBtStr;
        public string ManualBtStr
        {
            get
            {
                return manualBtStr;
            }
            set
            {
                manualBtStr = value;
                RaisePropertyChanged("ManualBtStr");
            }
        }

        /// <summary>
        /// Abort handle given to SearchWsdPrinter. endSearch sets it and toSearch resets it at the
        /// start, and as a manual-reset event it stays signalled until then.
        /// </summary>
        ManualResetEvent ablortEvent = new ManualResetEvent(false);

        public DelegateCommand AddPrinter_BackCommand { get; set; }

        public DelegateCommand Manual_Add_Command { get; set; }

        /// <summary>
        /// Only collapses the tips and wires the commands; a search starts only when SearchCommand
        /// or Research_Command runs.
        /// </summary>
        public PageListPrinterModel() : base()
        {
            FailedVisibility = Visibility.Collapsed;
            SucceedTipVisibility = Visibility.Collapsed;
            ErrorTipVisibility = Visibility.Collapsed;
            ManualBtStr = "Primary";

            Research_Command = new DelegateCommand();
            Research_Command.ExecuteAction = new Action<object>(Research);
            Searching = true;
            NextCommand = new DelegateCommand()
            {
                ExecuteAction = (o) =>
                {
                    // The event is recorded before the null check, so a call with no device is
                    // counted too.
                    BigDataLibrary.BigDataProvider.BigDataInstance.BeginEvent("Add a wireless printer");
                    if (o == null)
                    {
                        return;
                    }
                    WsdDeviceInforViewModel wsdDevice = o as WsdDeviceInforViewModel;
                    InstallInformation instalInfor = new InstallInformation();
                    // Looks up install data by exact model name. With no match, a default
                    // InstallInformation is used with only identity, address and the direct flag
                    // filled in; with several, the first in dictionary order is used.
                    var iis = from a in BelsaTraGlobal.InstallDatas where a.Value.ModelName.Equals(wsdDevice.ModelName) select a;
                    if (iis.Any())
                    {
                        instalInfor = iis.First().Value;
                    }
                    HLog.Info("To add printer: " + wsdDevice.FriendlyName);
                    instalInfor.GlobalIdentity = wsdDevice.GlobalIdentity;
                    instalInfor.Ip = wsdDevice.IpAddress;
                    instalInfor.IsWsdDirect = false;
                    // Called on the thread running the command, so it can wait up to a second
                    // while the worker is still alive.
                    endSearch();
                    PageAddPrinterProcess page = new PageAddPrinterProcess();
                    MainBridge.Seccondframe.Content = page;
                    page.SetInfor(instalInfor, InstallType.WSD);
                }
            };
            SearchCommand = new DelegateCommand()
            {
                ExecuteAction = async (o) =>
                {
                    if (device == null)
                    {
                        device = BelsaTraGlobal.Install.CreateDevice();
                    }
                    // Only WSD starts a search thread; for any other install type, only the event
                    // below is recorded.
                    if (InstallType == InstallType.WSD)
                    {
                        threadSearch = new Thread(new ParameterizedThreadStart(toSearch));
                        threadSearch.Start();
                    }
                    else
                    {

                    }
                    // Recorded right after the thread starts; the search itself is not awaited.
                    await BigDataProvider.BigDataInstance.RecordEvent("Search printers");
                }
            };

            Manual_Add_Command = new DelegateCommand()
            {
                ExecuteAction = async (o) =>
                {
                    HLog.Info("User Select WSD Direct!");
                    // Outside the Russian version, the user goes to the manual selection page and
                    // an event is recorded. Otherwise the USB connect page opens with the WSD
                    // install type and no event is recorded.
                    if (MainBridge.RussianVersion == false)   
                    {
                        PageManualSelFun page = new PageManualSelFun();
                        MainBridge.Seccondframe.Content = page;
                        await BigDataProvider.BigDataInstance.RecordEvent("Manually add printer");
                    }
                    else
                    {
                        PageUsbConnect page = new PageUsbConnect();
                        page.SetInstallType(InstallType.WSD);
                        MainBridge.Seccondframe.Content = page;
                    }
                }
            };
        }

        /// <summary>
        /// Stops the search cooperatively first: the set event and the cleared flag let discovery
        /// return. A thread still alive one second later is aborted. Back runs this on a separate
        /// task so its caller does not wait, while NextCommand calls it directly.
        /// </summary>
        public void endSearch()
        {
            ablortEvent.Set();
            _to_continue_search = false;
            if (threadSearch != null)
            {
                if (threadSearch.IsAlive)
                {
                    Thread.Sleep(1000);
                }
                if (threadSearch.IsAlive)
                {
                    threadSearch.Abort();
                }
            }
        }

        public DelegateCommand SearchCommand { get; set; }

        /// <summary>
        /// Visible whenever the status is neither Normal nor Searching, that is, after a search has
        /// ended; the SearchStatus setter raises its change.
        /// </summary>
        public Visibility ReserchButtonVisibility
        {
            get
            {
                return (searchStatus != SearchStatus.Normal && searchStatus != SearchStatus.Searching) ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        public DelegateCommand Research_Command { get; set; }
        /// <summary>
        /// Runs SearchCommand with this view model as its parameter; SearchCommand does not read
        /// the parameter.
        /// </summary>
        void Research(object parameter)
        {
            SearchCommand.Execute(this);
        }


        /// <summary>
        /// The field and change notifications are set on the calling thread, often the worker. The
        /// text and visibility updates are queued with BeginInvoke and read searchStatus when they
        /// run, not when it was set.
        /// </summary>
        public SearchStatus SearchStatus
        {
            set
            {
                searchStatus = value;
                RaisePropertyChanged("SearchStatus");
                RaisePropertyChanged("ReserchButtonVisibility");
                RaisePropertyChanged("SearchStatusVisibility");
                SearchDeivcePage.CurrentPage.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(()=>
                {
                    // Normal changes nothing here, and Searching only changes the text.
                    if (searchStatus == SearchStatus.Searching)
                    {
                        StatusMsg = (string)(System.Windows.Application.Current.Resources["PageListPrinter_SearchTextOne"]);
                    }
                    else if (searchStatus == SearchStatus.SearchNoData)
                    {
                        StatusMsg = (string)(System.Windows.Application.Current.Resources["PageListPrinter_SearchTextNoData"]);
                        Searching = false;
                        FailedVisibility = Visibility.Visible;
                        // Replaces the "Primary" value that the constructor and each new search
                        // put in ManualBtStr.
                        ManualBtStr = (string)(System.Windows.Application.Current.Resources["SearchDeivcePage_ManualAddPrinter"]);
                    }
                    else if (searchStatus == SearchStatus.SearchOk)
                    {
                        StatusMsg = (string)(System.Windows.Application.Current.Resources["PageListPrinter_SearchTextOk"]);
                        Searching = false;
                        // FailedVisibility is not touched here; toSearch has already collapsed it
                        // at the start of the search.
                        SucceedTipVisibility = Visibility.Visible;
                    }
                }));
            }
            get
            {
                return searchStatus;
            }
        }

        public Visibility FailedVisibility
        {
            get { return _failed_visibility; }
            set
            {
                _failed_visibility = value;
                RaisePropertyChanged("FailedVisibility");
            }
        }

        bool _ShowInforTip = false;
        public Visibility SearchStatusVisibility
        {
            get
            {
                // Hidden only on SearchOk, so the status area stays visible while searching and
                // after a search finds nothing.
                return (searchStatus != SearchStatus.SearchOk) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Worker thread body. It resets the UI, takes a snapshot of the printers already
        /// installed, runs discovery until the timeout or an abort, then sets the final status. Any
        /// exception is logged and ends the search as "no data", so it can be run again.
        /// </summary>
        void toSearch(object state)
        {
            try
            {
                // Set first so the "searching" text is queued before the list is reset.
                SearchStatus = SearchStatus.Searching;
                // Clears an abort left set by an earlier endSearch, which would otherwise stop
                // this discovery at once.
                ablortEvent.Reset();
                // Invoke waits, so the list is cleared and the tips reset before any discovery
                // result can be posted.
                SearchDeivcePage.CurrentPage.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    this.Searching = true;
                    ManualBtStr = "Primary";
                    FailedVisibility = Visibility.Collapsed;
                    SucceedTipVisibility = Visibility.Collapsed;
                    wsd_devices_List.Clear();
                    // The network check only sets the error tip; the search goes on either way.
                    if (SystemInfoCore.checkNetIsConnected())
                    {
                        ErrorTipVisibility = Visibility.Collapsed;
                    }
                    else
                    {
                        ErrorTipVisibility = Visibility.Visible;
                    }
                }));
                // Snapshot of installed printers. Port names are lowercased and ids pass through
                // GetWsdLowerUuid, so they can be compared with the normalised identity of each
                // found device.
                List<PRINTER_INFOR> printers = new List<PRINTER_INFOR>();
                IPrinter printer = BelsaTraGlobal.Install.CreatePrinter();
                bool ret1 = printer.EnumPrinter("", new PrinterInforCallback((_infor) =>
                {
                    _infor.PortName = _infor.PortName.ToLower();
                    _infor.DevIdOrUUID = Install.GetWsdLowerUuid(_infor.DevIdOrUUID);
                    printers.Add(_infor);
                }));
                // Checked after enumeration, so the installed list is built even when no search
                // follows.
                if (device == null)
                {
                    SearchStatus = SearchStatus.SearchNoData;
                    return;
                }
                if (InstallType == InstallType.WSD)
                {
                    // Set again because endSearch from an earlier search may have cleared it.
                    _to_continue_search = true;
                    device.SearchWsdPrinter(new WsdCallback((_infor) =>
                    {
                        // Each result is posted asynchronously, with the info passed as the
                        // action's argument, so the filtering and list changes below run on the UI
                        // thread.
                        SearchDeivcePage.CurrentPage.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<WSD_PNP_INFOR>((wsdPrinter) =>
                        {
                            // Keeps only devices whose trimmed model name and exact manufacturer
                            // match install data; other devices are logged and dropped.
                            var pis = from a in BelsaTraGlobal.InstallDatas where a.Value.ModelName.Equals(_infor.ModelName.Trim()) 
                                          &&
                                      a.Value.Manufacturer.Equals(_infor.Manufacturer) select a;
                            if (!pis.Any())
                            {
                                HLog.Debug("MFG:" + _infor.Manufacturer + " Model:" + _infor.ModelName + " FriendlyName：" + _infor.FriendlyName);
                                return;
                            }
                            // A device whose trimmed identity is already listed is skipped, so
                            // repeated reports add one row.
                            var wsddevices = from a in wsd_devices_List where a.GlobalIdentity.Equals(_infor.GlobalIdentity.Trim()) select a;
                            if (wsddevices.Any())
                            {
                                return;
                            }
                            // Matches the normalised identity against the snapshot; installed
                            // printers are only logged, so every row added here has IsExist false.
                            bool isInstalled = printers.Where(p => p.DevIdOrUUID.Equals(Install.GetWsdLowerUuid(_infor.GlobalIdentity.Trim()))).Any();
                            if (isInstalled)
                            {
                                HLog.Info("printer is exist." + _infor.FriendlyName);
                            }
                            else
                            {
                                HLog.Info("Find Printer:" + _infor.FriendlyName);
                                wsd_devices_List.Add(new WsdDeviceInforViewModel()
                                {
                                    Manufacturer = wsdPrinter.Manufacturer.Trim(),
                                    ModelName = wsdPrinter.ModelName.Trim(),
                                    FriendlyName = wsdPrinter.FriendlyName.Trim(),
                                    IpAddress = wsdPrinter.XAddrs.Trim(),
                                    GlobalIdentity = wsdPrinter.GlobalIdentity.Trim(),
                                    AddCommand = NextCommand,
                                    IsExist = isInstalled,
                                    Icon = "pack://Application:,,,/belsatra.Resource;component/Images/" + pis.ElementAt(0).Value.Icon
                                });
                            }
                        }), _infor);
                        // Tells discovery whether to go on; false once endSearch has run.
                        return _to_continue_search;
                    }), ablortEvent, 30000);
                }
                else
                {

                }

                // This count is read on the worker thread after discovery returns, once the
                // additions already posted to the dispatcher have run.
                SearchDeivcePage.CurrentPage.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => { }));
                // Any listed device makes the search a success, otherwise it ends with no data.
                if (wsd_devices_List.Count > 0)
                {
                    SearchStatus = SearchStatus.SearchOk;
                }
                else
                {
                    SearchStatus = SearchStatus.SearchNoData;
                    // Also set by the action queued in the SearchStatus setter; here it is set on
                    // the worker thread.
                    FailedVisibility = Visibility.Visible;
                }

                // Hides the network error tip when devices were found even though the network
                // check failed.
                if(ErrorTipVisibility == Visibility.Visible)
                {
                    if (wsd_devices_List.Count > 0)
                    {
                        ErrorTipVisibility = Visibility.Collapsed;
                    }
                }
            }
            catch(Exception e)
            {
                // Only the stack trace is logged, without the exception message.
                HLog.Info(e.StackTrace);
                SearchStatus = SearchStatus.SearchNoData;
            }
        }

        public override async void Back(object parameter)
        {
            // Ending the search runs on its own task, so the navigation below happens at once
            // while the worker winds down.
            new Task(runEndSearch).Start();

            // Set before GoBack, and navigation happens only when the frame has history.
            MainBridge.AllowBack = true;
            if (MainBridge.Seccondframe.CanGoBack)
            {
                MainBridge.Seccondframe.GoBack();
            }
            await BigDataProvider.BigDataInstance.RecordEvent("Back to AddWay Page");
        }

        public override void Exit(object parameter)
        {
            PromptWindow window = new PromptWindow();
            // Fills the prompt from resource keys for the title, content and both buttons.
            belsatra.Views.CustomWindows.PopupWindowGlobal.SetDataContent(window, "D_MsgExitTitle", "D_MsgExitCommonContent", "Button_Ok", "Button_CancelTips");

            var dialogResult = window.ShowDialog();
            if (dialogResult == true)
            {
                // Only a confirmed dialog clears the frame; a cancel or close leaves the page as
                // it is.
                MainBridge.Seccondframe.Content = null;
            }
        }

        public bool ShowInforTip
        {
            get
            {
                return _ShowInforTip;
            }
            set
            {
                _ShowInforTip = value;
                RaisePropertyChanged("ShowInforTip");
            }
        }

        /// <summary>
        /// Parameterless wrapper so endSearch can be passed to the Task that Back starts.
        /// </summary>
        void runEndSearch()
        {
            this.endSearch();
        }
    }
}
