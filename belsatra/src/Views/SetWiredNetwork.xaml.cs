/*
 * Code-behind for a wired network setup page: the constructor creates and binds a
 * SetWiredNetworkViewModel, and SetPrinterName passes the printer name to that same instance.
 */
namespace belsatra.Views
{
    /// <summary>
    /// SetWiredNetwork.xaml 的交互逻辑
    /// </summary>
    using CommonStylesLib.BaseControls;
    using CommonStylesLib.Common;
    using CommonStylesLib.MsgWindows;
    using belsatra.Models;
    using belsatra.ViewModels;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    public partial class SetWiredNetwork : TemplatedPage
    {
        SetWiredNetworkViewModel viewModel;
        public SetWiredNetwork()
        {
            InitializeComponent();
            viewModel = new SetWiredNetworkViewModel();
            DataContext = viewModel;
        }

        /// <summary>
        /// 设置打印机名字
        /// </summary>
        /// <param name="_printerName">打印机名字</param>
        public void SetPrinterName(string _printerName)
        {
            // The view model exists from the constructor on, so this can be called any time after
            // the page is created.
            viewModel.printerName = _printerName;
        }

    }
}
