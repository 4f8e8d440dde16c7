/*
 * A page bound to a PageAddUseIpViewModel. While the page is loaded, each OutOfRange event from
 * the PrinterIPAddress control opens a modal prompt. The prompt's text comes from the
 * AddWiredPrinter_FormartErr resource string, filled with the entered text and the allowed minimum
 * and maximum.
 */
using CommonStylesLib.Common;
using CommonStylesLib.CustomControls;
using CommonStylesLib.MsgWindows;
using belsatra.ViewModels;
using belsatra.Views.CustomWindows;
using System.Windows;
using System.Windows.Controls;

namespace belsatra.Views
{
    /// <summary>
    /// PageAddUseIp.xaml 的交互逻辑
    /// </summary>
    public partial class PageAddUseIp : CommonStylesLib.BaseControls.TemplatedPage
    {
        PageAddUseIpViewModel model = new PageAddUseIpViewModel();
        public PageAddUseIp()
        {
            InitializeComponent();

            this.Loaded += Panel_Loaded;
            this.Unloaded += Panel_UnLoaded;

            this.DataContext = model;
        }

        private void Panel_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribed on every Loaded and unsubscribed on Unloaded, so a page loaded again
            // still shows the prompt once.
            PrinterIPAddress.OutOfRange += PrinterIPAddress_OutOfRange;
        }

        private void PrinterIPAddress_OutOfRange(object _sender, int Min, int Max)
        {
            TextBox textBox = _sender as TextBox;
            PromptWindow promptWindow = new PromptWindow();
            string format = (string)Application.Current.Resources["AddWiredPrinter_FormartErr"];
            // The format string receives the TextBox text, Min and Max as arguments 0, 1 and 2, in
            // that order.
            string text = string.Format(format, textBox.Text, Min, Max);
            PopupWindowGlobal.SetDataContent(promptWindow, "Windows_Tip", text, "Btn_Know", null);
            // ShowDialog blocks this handler until the user closes the prompt.
            promptWindow.ShowDialog();
        }

        private void Panel_UnLoaded(object sender, RoutedEventArgs e)
        {
            PrinterIPAddress.OutOfRange -= PrinterIPAddress_OutOfRange;
        }
    }
}
