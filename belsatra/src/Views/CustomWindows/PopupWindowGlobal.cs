using CommonStylesLib.MsgWindows;
using System.Windows;

namespace belsatra.Views.CustomWindows
{
    public static class PopupWindowGlobal
    {
        /// <summary>
        /// Fills the message window's title, message and button texts. Each argument is a resource
        /// key, or the text itself when no resource has that key; a null button text leaves that
        /// button out.
        /// </summary>
        public static void SetDataContent(Window window, string title, string message, string ok, string cancel)
        {
            var model = window.DataContext as PromptWindowViewModel;
            if (model == null)
            {
                model = new PromptWindowViewModel();
                window.DataContext = model;
            }
            model.Title = Text(window, title);
            model.Message = Text(window, message);
            model.OkText = Text(window, ok);
            model.CancelText = Text(window, cancel);
        }

        private static string Text(FrameworkElement element, string key)
        {
            if (key == null)
            {
                return null;
            }
            return element.TryFindResource(key) as string ?? key;
        }
    }
}
