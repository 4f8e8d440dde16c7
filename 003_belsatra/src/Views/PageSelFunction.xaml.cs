using belsatra.Types;
using CommonStylesLib.BaseControls;

namespace belsatra.Views
{
    /// <summary>
    /// The page of the ways to add a printer.
    /// </summary>
    public partial class PageSelFunction : TemplatedPage
    {
        private InstallType installType = InstallType.WSD;

        public PageSelFunction()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Preselects the way to add the printer.
        /// </summary>
        public void SetInstallType(InstallType type)
        {
            installType = type;
        }
    }
}
