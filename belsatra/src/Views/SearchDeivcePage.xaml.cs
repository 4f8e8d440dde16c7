/*
 * Code-behind for a device search page: constructing it registers it as the static CurrentPage and
 * with DeviceListDataTemplateSelector, binds a new PageListPrinterModel and starts searching at
 * once. Clicking the loading area restarts a search, the close confirmation ends it, and the info
 * tip buttons toggle ShowInforTip and record analytics events.
 */
namespace belsatra.Views
{
    /// <summary>
    /// SearchDeivcePage.xaml 的交互逻辑
    /// </summary>
    using BigDataLibrary;
    using CommonStylesLib.BaseControls;
    using CommonStylesLib.Common;
    using belsatra.Models;
    using belsatra.ViewModels;
    using belsatra.ViewModels.Common;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    using System.Threading.Tasks;
    using belsatra.Views.Common;

    public partial class SearchDeivcePage : TemplatedPage
    {

        static public SearchDeivcePage CurrentPage = null;
        PageListPrinterModel pageListPrinterModel = null;
        public SearchDeivcePage()
        {
            InitializeComponent();
            // Both static references point to the most recently constructed page, replacing any
            // earlier one.
            CurrentPage = this;
            DeviceListDataTemplateSelector._pageListPrinter = this;
            pageListPrinterModel = new PageListPrinterModel();
            DataContext = pageListPrinterModel;
            this.AddTaskCloseConfirm(new DelegateCommand()
            {
                ExecuteAction = o =>
                {
                    // endSearch runs in a separately started Task instead of inline inside the
                    // command's action.
                    new Task(() =>
                    {
                        pageListPrinterModel.endSearch();
                    }).Start();

                }
            }, "D_MsgTitle", "PAPP_Msg_Back", "Button_Confirm", "Button_Cancel");
            pageListPrinterModel.SearchCommand.Execute(null);

        }
        private void SearchDeivcePage_Loaded(object sender, RoutedEventArgs e)
        {

        }
        private void scrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Scrolling the wheel up gives a positive Delta, e.g. 120, so the offset drops by 120
            // and the list moves up; Handled stops the event from also scrolling anything else.
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        private void LoadingWait_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!pageListPrinterModel.Searching)
            {
                // Clearing first means a restarted search fills an empty list; nothing happens
                // while a search is still running.
                pageListPrinterModel.WsdDevicesList.Clear();
                pageListPrinterModel.SearchCommand.Execute(null);
            }
        }
        private async void InforButton_Click(object sender, RoutedEventArgs e)
        {
            // The event is recorded only when the tip goes from hidden to shown, so clicks while
            // it is already visible log nothing.
            if (!pageListPrinterModel.ShowInforTip)
            {
                pageListPrinterModel.ShowInforTip = true;
                await BigDataProvider.BigDataInstance.RecordEvent("Manually add printer Tip");
            }
        }

        private async void Button_tips_ok_Click(object sender, RoutedEventArgs e)
        {
            pageListPrinterModel.ShowInforTip = false;
            await BigDataProvider.BigDataInstance.RecordEvent("Manually add printer Tip Ok");
        }
    }
}
