using belsatra.ViewModels.Common;
using System.Collections.ObjectModel;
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
            }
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
        }

        /// <summary>
        /// The SSID box's SelectionChanged; sender is the box.
        /// </summary>
        public void combox_Selected(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
