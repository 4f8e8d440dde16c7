using belsatra.ViewModels.Common;

namespace belsatra.ViewModels
{
    /// <summary>
    /// View model of the page that sets the printer's wired network: DHCP or a static address.
    /// </summary>
    public class SetWiredNetworkViewModel : ViewModelBase
    {
        public string printerName = "";

        private bool isDhcp = true;
        private string ipAddress = "";
        private string ipMask = "";
        private string ipGateway = "";
        private string dnsPrimary = "";
        private string dnsStandby = "";

        public SetWiredNetworkViewModel()
        {
            NextStep_BtnCommand = new DelegateCommand();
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
    }
}
