using belsatra.ViewModels.Common;
using belsatra.Views;

namespace belsatra.ViewModels
{
    /// <summary>
    /// View model of the page that asks for the printer's USB cable; its install type says what
    /// follows.
    /// </summary>
    public class PageUsbConnectModel : ViewModelBase
    {
        public PageUsbConnectModel()
            : base()
        {
            NextCommand = new DelegateCommand();
            // The install type goes on to the page that checks the plugged printer.
            NextCommand.ExecuteAction = (o) =>
            {
                PageWaitUsbConnect page = new PageWaitUsbConnect();
                page.SetInstallType(InstallType);
                MainBridge.Seccondframe.Content = page;
            };
        }
    }
}
