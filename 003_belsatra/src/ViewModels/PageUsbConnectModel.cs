using CommonStylesLib.MsgWindows;
using belsatra.ViewModels.Common;
using belsatra.Views;
using belsatra.Views.CustomWindows;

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

        public override void Back(object parameter)
        {
            MainBridge.AllowBack = true;
            if (MainBridge.Seccondframe.CanGoBack)
            {
                MainBridge.Seccondframe.GoBack();
            }
        }

        public override void Exit(object parameter)
        {
            var dialogWindow = new PromptWindow();
            PopupWindowGlobal.SetDataContent(dialogWindow, "D_MsgExitTitle", "D_MsgExitCommonContent", "Button_Ok", "Button_CancelTips");
            if (dialogWindow.ShowDialog() == true)
            {
                MainBridge.Seccondframe.Content = null;
            }
        }
    }
}
