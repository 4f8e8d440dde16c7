using belsatra.Models.Interfaces.Types;
using belsatra.Types;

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

        public virtual void Back(object parameter)
        {
        }

        public virtual void Exit(object parameter)
        {
        }
    }
}
