using belsatra.ViewModels.Common;

namespace belsatra.ViewModels
{
    /// <summary>
    /// One network printer found by the search, as the search page lists it.
    /// </summary>
    public class WsdDeviceInforViewModel
    {
        public string Manufacturer { get; set; }

        public string ModelName { get; set; }

        public string FriendlyName { get; set; }

        public string IpAddress { get; set; }

        public string GlobalIdentity { get; set; }

        /// <summary>
        /// Adds this printer; the list passes the item itself as parameter.
        /// </summary>
        public DelegateCommand AddCommand { get; set; }

        public bool IsExist { get; set; }

        public string Icon { get; set; }
    }
}
