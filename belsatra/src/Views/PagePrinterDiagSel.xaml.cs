using belsatra.ViewModels;
using CommonStylesLib.BaseControls;

namespace belsatra.Views
{
    /// <summary>
    /// The diagnosis' first page: chooses the printer model to diagnose.
    /// </summary>
    public partial class PagePrinterDiagSel : TemplatedPage
    {
        public PagePrinterDiagSel()
        {
            InitializeComponent();
            DataContext = new PagePrinterDiagSelViewModel();
        }
    }
}
