using belsatra.Models.Interfaces.Types;
using belsatra.Types;
using belsatra.Views.CustomWindows;
using CommonStylesLib.MsgWindows;

namespace belsatra.ViewModels.Common
{
    /// <summary>
    /// Base of the wizard pages' view models: the install type and information that pass from page
    /// to page, and the next, back and exit commands.
    /// </summary>
    public class ViewModelBase : NotificationObject
    {
        /// <summary>
        /// Starts as WSD: nothing sets the type of the network search page's model before it
        /// searches.
        /// </summary>
        protected InstallType _installType = InstallType.WSD;

        public ViewModelBase()
        {
            NextCommand = new DelegateCommand();
            BackCommand = new DelegateCommand { ExecuteAction = Back };
            ExitCommand = new DelegateCommand { ExecuteAction = Exit };
        }

        public InstallType InstallType
        {
            get { return _installType; }
            set
            {
                _installType = value;
                RaisePropertyChanged("InstallType");
            }
        }

        public InstallInformation Information { get; set; }

        public DelegateCommand NextCommand { get; set; }

        public DelegateCommand BackCommand { get; set; }

        public DelegateCommand ExitCommand { get; set; }

        /// <summary>
        /// Goes back to the page before, in the second frame.
        /// </summary>
        public virtual void Back(object parameter)
        {
            MainBridge.AllowBack = true;
            if (MainBridge.Seccondframe.CanGoBack)
            {
                MainBridge.Seccondframe.GoBack();
            }
        }

        /// <summary>
        /// Ends the wizard once the user confirms.
        /// </summary>
        public virtual void Exit(object parameter)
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
