/*
 * Code-behind for a page whose view model drives a manual selection step; the primary button and
 * SetType both just forward to the one PageManualSelFunModel created here.
 */
namespace belsatra.Views
{
    /// <summary>
    /// PageManualSelFun.xaml 的交互逻辑
    /// </summary>
    using CommonStylesLib.BaseControls;
    using belsatra.ViewModels.Common;
    using belsatra.ViewModels;

    public partial class PageManualSelFun : TemplatedPage
    {
        PageManualSelFunModel model;
        public PageManualSelFun()
        {
            model = new PageManualSelFunModel();
            InitializeComponent();
            DataContext = model;
            // Pressing the primary button runs the model's NextCommand with a null parameter, so
            // the model decides what happens next.
            PrimaryButtonCommandE = new DelegateCommand()
            {
                ExecuteAction = o =>
                {
                    model.NextCommand.Execute(null);
                }
            };
        }

        public void SetType(PageManualSelFunModel.SelType type)
        {
            model.SetManualType(type);
        }
    }

}
