using belsatra.Models;
using belsatra.ViewModels.Common;
using belsatra.Views.CustomWindows;
using CommonStylesLib.MsgWindows;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace belsatra.ViewModels
{
    /// <summary>
    /// View model of the page that sends a Wi-Fi network's SSID and password to the printer.
    /// </summary>
    public class SelectWifiPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Shown in gray in the empty SSID box.
        /// </summary>
        public const string SSID_HINTTEXT = "Network name (SSID)";

        private string printerName;

        private string ssid = "";

        private bool nextStep_BtnIsEnabled = false;

        /// <summary>
        /// True while the printer's network is being set.
        /// </summary>
        public bool isSettingNetwork = false;

        public SelectWifiPageViewModel(string printerName)
        {
            this.printerName = printerName;
            NextStep_BtnCommand = new DelegateCommand();
            NextStep_BtnCommand.ExecuteAction = NextStep;
        }

        /// <summary>
        /// This computer's known Wi-Fi networks.
        /// </summary>
        public ObservableCollection<WLAN> ssidlist { get; } = new ObservableCollection<WLAN>();

        public string SSID
        {
            get { return ssid; }
            set
            {
                ssid = value;
                RaisePropertyChanged("SSID");
                NextStep_BtnIsEnabled = !isSettingNetwork && HasSsid;
            }
        }

        /// <summary>
        /// The gray hint is not an SSID.
        /// </summary>
        private bool HasSsid
        {
            get { return !string.IsNullOrEmpty(ssid) && ssid != SSID_HINTTEXT; }
        }

        public bool NextStep_BtnIsEnabled
        {
            get { return nextStep_BtnIsEnabled; }
            set
            {
                nextStep_BtnIsEnabled = value;
                RaisePropertyChanged("NextStep_BtnIsEnabled");
            }
        }

        /// <summary>
        /// Next; the page passes its password box as parameter.
        /// </summary>
        public DelegateCommand NextStep_BtnCommand { get; set; }

        /// <summary>
        /// Fills ssidlist.
        /// </summary>
        public void _GetWLANList(bool refresh)
        {
            // The page calls this on every load; the list is read again only when asked.
            if (!refresh && ssidlist.Count > 0)
            {
                return;
            }

            ssidlist.Clear();
            try
            {
                // Only the layout of netsh's output is relied on, not its words: a profile is an
                // indented "label : name" line, the SSID is the one quoted value, and the key is
                // the one line that key=clear adds.
                var names = new List<string>();
                foreach (string line in RunNetsh("wlan show profiles"))
                {
                    if (line.StartsWith(" ") && line.Contains(":") && !names.Contains(ValueOf(line)))
                    {
                        names.Add(ValueOf(line));
                    }
                }

                foreach (string name in names)
                {
                    var wlan = new WLAN { ssid = name, Key = "" };
                    string args = "wlan show profile name=\"" + name + "\"";
                    var plain = new HashSet<string>(RunNetsh(args));
                    foreach (string line in RunNetsh(args + " key=clear"))
                    {
                        if (!line.StartsWith(" ") || !line.Contains(":"))
                        {
                            continue;
                        }

                        string value = ValueOf(line);
                        if (!plain.Contains(line))
                        {
                            wlan.Key = value;
                        }
                        else if (value.Length > 1 && value.StartsWith("\"") && value.EndsWith("\""))
                        {
                            wlan.ssid = value.Substring(1, value.Length - 2);
                        }
                    }
                    ssidlist.Add(wlan);
                }
            }
            catch (Exception ex)
            {
                CsharpLog.HLog.Error("read WLAN list failed." + ex);
            }
            CsharpLog.HLog.Info("WLAN count:" + ssidlist.Count);
        }

        /// <summary>
        /// The SSID box's SelectionChanged; sender is the box.
        /// </summary>
        public void combox_Selected(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
            {
                return;
            }

            var wlan = e.AddedItems[0] as WLAN;
            var passwordBox = ((FrameworkElement)sender).FindName("passwordBox") as PasswordBox;
            if (wlan != null && passwordBox != null)
            {
                passwordBox.Password = wlan.Key ?? "";
            }
        }

        /// <summary>
        /// Sends SSID and password to the printer, then waits for it to connect.
        /// </summary>
        private void NextStep(object parameter)
        {
            string password = ((PasswordBox)parameter).Password;
            string wifiSsid = SSID;
            isSettingNetwork = true;
            NextStep_BtnIsEnabled = false;

            Task.Run(() =>
            {
                bool connected = false;
                IntPtr hiot = IntPtr.Zero;
                try
                {
                    // A printer that the host lists is reached through the host; any other through
                    // a handle opened here.
                    bool has_added = MainBridge.Add_IsExistInMainList != null && MainBridge.Add_IsExistInMainList(printerName);
                    int ret;
                    if (has_added)
                    {
                        ret = MainBridge.Add_ConnectToWLAN?.Invoke(printerName, wifiSsid, password) ?? -1;
                    }
                    else
                    {
                        hiot = HIoTManager.HiotInit(printerName);
                        ret = hiot == IntPtr.Zero ? -1 : HIoTManager.ConnectToWLAN(hiot, wifiSsid, password);
                    }
                    CsharpLog.HLog.Info(string.Format("ConnectToWLAN ret:{0} has_added:{1}", ret, has_added));

                    // One status check a second, CheckResultTimeout times.
                    int res_counter = BelsaTraGlobal.getAppSettingIntVal("CheckResultTimeout", 30);
                    for (int i = 0; ret >= 0 && i < res_counter && !connected; i++)
                    {
                        Thread.Sleep(1000);
                        int status = has_added
                            ? MainBridge.Add_CheckConnectToWLANStatus?.Invoke(printerName) ?? -1
                            : HIoTManager.CheckConnectStatus(hiot);
                        connected = status == 1;
                    }
                }
                catch (Exception ex)
                {
                    CsharpLog.HLog.Error("set wifi failed." + ex);
                }
                finally
                {
                    if (hiot != IntPtr.Zero)
                    {
                        HIoTManager.HiotEnd(hiot);
                    }
                }

                CsharpLog.HLog.Info("wifi connected:" + connected);
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    isSettingNetwork = false;
                    NextStep_BtnIsEnabled = HasSsid;

                    var prompt = new PromptWindow();
                    PopupWindowGlobal.SetDataContent(prompt, "D_MsgTitle",
                        connected ? "SetWifi_ConnectOk" : "SetWifi_ConnectFailed", "Button_Ok", null);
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

        /// <summary>
        /// Runs netsh with the arguments and returns the lines it writes.
        /// </summary>
        private static string[] RunNetsh(string arguments)
        {
            var info = new ProcessStartInfo("netsh", arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                // Console programs write in the OEM code page.
                StandardOutputEncoding = Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage)
            };
            using (var process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            }
        }

        /// <summary>
        /// The text after the first ':' of a "label : value" line, trimmed.
        /// </summary>
        private static string ValueOf(string line)
        {
            return line.Substring(line.IndexOf(':') + 1).Trim();
        }
    }
}
