// Stand-in for the maker's shared WPF UI library: the "connecting" overlay.
using System.Windows.Controls;

namespace CommonStylesLib.CustomControls
{
    /// <summary>
    /// A half-transparent cover with a running progress bar and "Connecting...", laid over a page
    /// while a device is being reached.
    /// </summary>
    public partial class ConnectingUSBUserCtrl : UserControl
    {
        public ConnectingUSBUserCtrl()
        {
            InitializeComponent();
        }
    }
}
