/*
 * Reads and writes a printer's wired network settings through HIoTManager, opening a handle per
 * operation and closing it with HiotEnd. Setting printerName reads the current settings on a
 * thread-pool thread into the bound properties. NextStep takes a snapshot of those properties and
 * sends it with SetEthernet on a background task. It then polls the connection once a second, and
 * on the UI thread shows a result prompt; on success it clears the frame and notifies MainBridge.
 */
using belsatra.Models;
using belsatra.ViewModels.Common;
using belsatra.Views.CustomWindows;
using CommonStylesLib.MsgWindows;
using Newtonsoft.Json;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace belsatra.ViewModels
{
    /// <summary>
    /// View model of the page that sets the printer's wired network: DHCP or a static address.
    /// </summary>
    public class SetWiredNetworkViewModel : ViewModelBase
    {
        /// <summary>
        /// ip_mode and dns_mode of HIoTManager.SetEthernet and of GetEthernet's JSON.
        /// </summary>
        private const int MODE_DHCP = 0;
        private const int MODE_STATIC = 1;

        /// <summary>
        /// The part of HIoTManager.GetEthernet's JSON that the page shows.
        /// </summary>
        private class EthernetJson
        {
            /// <summary>
            /// Json.NET matches property names to keys ignoring case; a missing key leaves the
            /// default, so no mode means 0, DHCP, and no address means null.
            /// </summary>
            public int IpMode { get; set; }
            public string IpAddress { get; set; }
            public string IpMask { get; set; }
            public string IpGateway { get; set; }
            public string DnsPrimary { get; set; }
            public string DnsStandby { get; set; }
        }

        private string _printerName = "";

        /// <summary>
        /// Set by the page after construction; setting it reads the printer's Ethernet settings.
        /// </summary>
        public string printerName
        {
            get { return _printerName; }
            // Each set starts its own read and returns at once, so the properties fill in later,
            // and setting the name twice runs two reads.
            set
            {
                _printerName = value;
                Task.Run(() => ReadEthernet());
            }
        }

        /// <summary>
        /// True while the settings are being applied.
        /// </summary>
        private bool isSettingNetwork = false;

        private bool isDhcp = true;
        private string ipAddress = "";
        private string ipMask = "";
        private string ipGateway = "";
        private string dnsPrimary = "";
        private string dnsStandby = "";

        public SetWiredNetworkViewModel()
        {
            NextStep_BtnCommand = new DelegateCommand();
            NextStep_BtnCommand.ExecuteAction = NextStep;
        }

        /// <summary>
        /// Setting false changes nothing; only true switches the mode.
        /// </summary>
        public bool IsDhcp
        {
            get { return isDhcp; }
            set
            {
                if (value)
                {
                    isDhcp = true;
                }
                // Raising both names refreshes both bound controls, since both read the one isDhcp
                // flag.
                RaisePropertyChanged("IsDhcp");
                RaisePropertyChanged("IsStatic");
            }
        }

        public bool IsStatic
        {
            get { return !isDhcp; }
            set
            {
                if (value)
                {
                    isDhcp = false;
                }
                RaisePropertyChanged("IsStatic");
                RaisePropertyChanged("IsDhcp");
            }
        }

        public string IpAddress
        {
            get { return ipAddress; }
            set
            {
                ipAddress = value;
                RaisePropertyChanged("IpAddress");
            }
        }

        public string IpMask
        {
            get { return ipMask; }
            set
            {
                ipMask = value;
                RaisePropertyChanged("IpMask");
            }
        }

        public string IpGateway
        {
            get { return ipGateway; }
            set
            {
                ipGateway = value;
                RaisePropertyChanged("IpGateway");
            }
        }

        public string DnsPrimary
        {
            get { return dnsPrimary; }
            set
            {
                dnsPrimary = value;
                RaisePropertyChanged("DnsPrimary");
            }
        }

        public string DnsStandby
        {
            get { return dnsStandby; }
            set
            {
                dnsStandby = value;
                RaisePropertyChanged("DnsStandby");
            }
        }

        /// <summary>
        /// Applies the settings to the printer.
        /// </summary>
        public DelegateCommand NextStep_BtnCommand { get; set; }

        /// <summary>
        /// Shows the printer's current Ethernet settings.
        /// </summary>
        private void ReadEthernet()
        {
            IntPtr hiot = HIoTManager.HiotInit(printerName);
            // A zero handle means the printer could not be opened; the properties keep their
            // current values.
            if (hiot == IntPtr.Zero)
            {
                CsharpLog.HLog.Info("open printer failed:" + printerName);
                return;
            }

            string json = HIoTManager.GetEthernet(hiot);
            // Closed before parsing, so a parse failure below cannot leave the handle open.
            HIoTManager.HiotEnd(hiot);
            CsharpLog.HLog.Info("GetEthernet:" + json);
            try
            {
                // An empty string gives null, handled next; malformed JSON or a null string throws
                // into the catch. Either way no property is changed.
                var ethernet = JsonConvert.DeserializeObject<EthernetJson>(json);
                if (ethernet == null)
                {
                    return;
                }

                // Any mode other than 0, not only 1, is shown as static.
                if (ethernet.IpMode == MODE_DHCP)
                {
                    IsDhcp = true;
                }
                else
                {
                    IsStatic = true;
                }
                // ?? keeps the bound strings non-null when a key is missing.
                IpAddress = ethernet.IpAddress ?? "";
                IpMask = ethernet.IpMask ?? "";
                IpGateway = ethernet.IpGateway ?? "";
                DnsPrimary = ethernet.DnsPrimary ?? "";
                DnsStandby = ethernet.DnsStandby ?? "";
            }
            catch (Exception ex)
            {
                CsharpLog.HLog.Error("parse Ethernet failed." + ex);
            }
        }

        /// <summary>
        /// Applies DHCP or the static address, then waits for the printer to connect.
        /// </summary>
        private void NextStep(object parameter)
        {
            if (isSettingNetwork)
            {
                return;
            }
            // Set before the task starts and cleared on the dispatcher only after the work ends,
            // so a click in between is ignored.
            isSettingNetwork = true;

            int mode = isDhcp ? MODE_DHCP : MODE_STATIC;
            // Snapshots taken on the calling thread, so edits made while the task runs do not
            // change what is sent.
            string address = IpAddress, mask = IpMask, gateway = IpGateway, primary = DnsPrimary, standby = DnsStandby;
            Task.Run(() =>
            {
                bool connected = false;
                IntPtr hiot = HIoTManager.HiotInit(printerName);
                if (hiot != IntPtr.Zero)
                {
                    // mode goes in as both the address mode and the DNS mode, so both are DHCP or
                    // both static.
                    int ret = HIoTManager.SetEthernet(hiot, mode, address, mask, gateway, mode, primary, standby);

                    // One status check a second, CheckResultTimeout times.
                    int res_counter = BelsaTraGlobal.getAppSettingIntVal("CheckResultTimeout", 30);
                    // CheckResultTimeout defaults to 30. A negative ret skips polling and leaves
                    // connected false; otherwise the first status of 1 ends the loop. For example,
                    // with 30 checks allowed and success on the third, it takes about 3 seconds.
                    for (int i = 0; ret >= 0 && i < res_counter && !connected; i++)
                    {
                        Thread.Sleep(1000);
                        connected = HIoTManager.CheckConnectStatus(hiot) == 1;
                    }
                    // Released only after polling, since CheckConnectStatus uses the same handle.
                    HIoTManager.HiotEnd(hiot);
                }

                CsharpLog.HLog.Info("wired connected:" + connected);
                // The prompt and the frame are UI objects, so this part runs on the dispatcher;
                // BeginInvoke lets the task finish without waiting.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    isSettingNetwork = false;

                    var prompt = new PromptWindow();
                    PopupWindowGlobal.SetDataContent(prompt, "D_MsgTitle",
                        connected ? "SetWiredNetwork_SetOk" : "SetWiredNetwork_SetFailed", "Button_Ok", null);
                    // ShowDialog blocks until the user closes the prompt, so the page is cleared
                    // only after that.
                    prompt.ShowDialog();
                    if (connected)
                    {
                        MainBridge.Seccondframe.Content = null;
                        MainBridge.updateLastUsageTime?.Invoke(printerName);
                        MainBridge.AdddPrinterOk?.Invoke(null);
                    }
                }));
            });
        }
    }
}
