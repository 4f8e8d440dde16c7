// Stand-in for the maker's shared WPF UI library: the address behind the IP address control.
using System.ComponentModel;

namespace CommonStylesLib.CustomControls
{
    /// <summary>
    /// The address an <see cref="IpAddressControl"/> edits, as dotted text ("192.168.0.10"); empty
    /// while all four boxes are empty.
    /// </summary>
    public class IpAddressViewModel : INotifyPropertyChanged
    {
        private string addressText = "";

        public event PropertyChangedEventHandler PropertyChanged;

        public string AddressText
        {
            get { return addressText; }
            set
            {
                addressText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AddressText)));
            }
        }
    }
}
