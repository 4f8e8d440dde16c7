/*
 * Code-behind for a waiting page built around a ConnectingUSBUserCtrl; the constructor's type
 * string goes to PageWaitUsbDisConnectModel, which also gets a back-reference to the page so it
 * can reach members such as Maskx.
 */
namespace belsatra.Views
{
    /// <summary>
    /// PageWaitUsbDisConnect.xaml 的交互逻辑
    /// </summary>
    using CommonStylesLib.BaseControls;
    using CommonStylesLib.CustomControls;
    using belsatra.ViewModels;
    using System.Windows;

    public partial class PageWaitUsbDisConnect : TemplatedPage
    {
        private PageWaitUsbDisConnectModel model;
        public ConnectingUSBUserCtrl Maskx
        {
            get { return mask; }
            set { this.mask = value; }
        }
        /// <summary>
        /// Created by the field initializer, so Maskx returns a control even before the constructor
        /// body runs.
        /// </summary>
        private ConnectingUSBUserCtrl mask = new ConnectingUSBUserCtrl();
        public PageWaitUsbDisConnect(string type)
        {
            InitializeComponent();
            model = new PageWaitUsbDisConnectModel(type);
            model.page = this;
            DataContext = model;
        }
    }
}
