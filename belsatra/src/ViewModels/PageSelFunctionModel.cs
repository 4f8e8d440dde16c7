using belsatra.Types;
using belsatra.ViewModels.Common;
using belsatra.Views;

namespace belsatra.ViewModels
{
    /// <summary>
    /// View model of the page of the ways to add a printer: a network search or USB. The install
    /// type is the choice; NextCommand opens the page that matches it.
    /// </summary>
    public class PageSelFunctionModel : ViewModelBase
    {
        public bool IsUsb
        {
            get
            {
                return InstallType == InstallType.USB;
            }
            set
            {
                if (value)
                {
                    SetInstallType(InstallType.USB);
                }
            }
        }

        public bool IsWsd
        {
            get
            {
                return InstallType == InstallType.WSD;
            }
            set
            {
                if (value)
                {
                    SetInstallType(InstallType.WSD);
                }
            }
        }

        public PageSelFunctionModel()
            : base()
        {
            NextCommand = new DelegateCommand();
            NextCommand.ExecuteAction = (o) =>
            {
                if (IsUsb)
                {
                    PageUsbConnect page = new PageUsbConnect();
                    page.SetInstallType(InstallType.USB);
                    MainBridge.Seccondframe.Content = page;
                }
                else
                {
                    MainBridge.Seccondframe.Content = new SearchDeivcePage();
                }
            };
        }

        /// <summary>
        /// Presets the choice and raises both flags, because both depend on the install type.
        /// </summary>
        public void SetInstallType(InstallType type)
        {
            InstallType = type;
            RaisePropertyChanged("IsUsb");
            RaisePropertyChanged("IsWsd");
        }
    }
}
