/*
 * Code-behind that only builds the page and binds it to a new SetNetworkViewModel; all behaviour
 * lives in that view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace belsatra.Views
{
    using CommonStylesLib.BaseControls;
    using belsatra.ViewModels;
    /// <summary>
    /// SetNetwork.xaml 的交互逻辑
    /// </summary>
    public partial class SetNetwork : TemplatedPage
    {
        public SetNetwork()
        {
            InitializeComponent();
            this.DataContext = new SetNetworkViewModel();
        }
    }
}
