using belsatra.Views.CustomWindows;
using CommonStylesLib.MsgWindows;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace belsatra.Views.Common
{
    public static class PageGlobalFun
    {
        /// <summary>
        /// While the page is shown, closing its window asks first (the four arguments are resource
        /// keys of the dialog's title, message and buttons): OK runs command and lets the window
        /// close, cancel keeps it open.
        /// </summary>
        public static void AddTaskCloseConfirm(this Page page, ICommand command, string titleKey, string messageKey, string okKey, string cancelKey)
        {
            Window window = null;
            CancelEventHandler closing = (sender, e) =>
            {
                var dialog = new PromptWindow();
                PopupWindowGlobal.SetDataContent(dialog, titleKey, messageKey, okKey, cancelKey);
                if (dialog.ShowDialog() == true)
                {
                    command.Execute(null);
                }
                else
                {
                    e.Cancel = true;
                }
            };
            RoutedEventHandler hook = (sender, e) =>
            {
                if (window == null)
                {
                    window = Window.GetWindow(page);
                    if (window != null)
                    {
                        window.Closing += closing;
                    }
                }
            };
            page.Loaded += hook;
            page.Unloaded += (sender, e) =>
            {
                if (window != null)
                {
                    window.Closing -= closing;
                    window = null;
                }
            };
            // Called from the page's own Loaded handler, the page is shown already.
            if (page.IsLoaded)
            {
                hook(page, null);
            }
        }
    }
}
