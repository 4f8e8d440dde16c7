using belsatra.Types;
using belsatra.ViewModels;
using CommonStylesLib.BaseControls;

namespace belsatra.Views
{
    /// <summary>
    /// The page of the ways to add a printer.
    /// </summary>
    public partial class PageSelFunction : TemplatedPage
    {
        private PageSelFunctionModel model = new PageSelFunctionModel();

        public PageSelFunction()
        {
            InitializeComponent();
            DataContext = model;
        }

        /// <summary>
        /// Preselects the way to add the printer.
        /// </summary>
        public void SetInstallType(InstallType type)
        {
            model.SetInstallType(type);
        }
    }
}
