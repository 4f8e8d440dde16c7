/*
 * A dialog owned by the application's main window and bound to a new PromptWindowViewModel; it
 * calls ShowContentCoverBorder(true) on the main window when it loads and
 * ShowContentCoverBorder(false) when it unloads, so the two calls always pair up.
 */
using CommonStylesLib.BaseControls;
using CommonStylesLib.Common;
using CommonStylesLib.MsgWindows;
using System.Windows;
using System.Windows.Controls;

namespace belsatra.Views
{
    /// <summary>
    /// FindWsdFailed.xaml 的交互逻辑
    /// </summary>
    public partial class FindWsdFailed : TemplatedWindow
    {
        public FindWsdFailed()
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            this.DataContext = new PromptWindowViewModel();

            Loaded += (sender, e) =>
            {
                (System.Windows.Application.Current.MainWindow).ShowContentCoverBorder(true);
            };
            Unloaded += (sender, e) =>
            {
                (System.Windows.Application.Current.MainWindow).ShowContentCoverBorder(false);
            };
        }
    }
}
