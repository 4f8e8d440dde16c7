// Stand-in for the maker's shared WPF UI library: fills the message of the window about to be
// shown.
using System;
using CommonStylesLib.BaseControls;
using CommonStylesLib.MsgWindows;

namespace CommonStylesLib.Common
{
    /// <summary>
    /// The callers make a window, call createWindowM or createWindowRL, then show that window. Both
    /// calls fill the <see cref="PromptWindowViewModel"/> of the TemplatedWindow made last on this
    /// thread that has not been shown yet (giving it one when its DataContext is something else);
    /// with no such window they do nothing.
    /// </summary>
    public static class MsgWindowManager
    {
        [ThreadStatic]
        private static TemplatedWindow pending;

        /// <summary>
        /// A message with one button: it closes the window with DialogResult true after running
        /// its action (null: none).
        /// </summary>
        public static void createWindowM(string title, string message, string buttonText, Action buttonAction)
        {
            Fill(title, message, buttonText, null, buttonAction, null);
        }

        /// <summary>
        /// A message with a left button (DialogResult true) and a right button (DialogResult
        /// false), each running its action (null: none) before the window closes.
        /// </summary>
        public static void createWindowRL(string title, string message, string leftText, string rightText,
            Action leftAction, Action rightAction)
        {
            Fill(title, message, leftText, rightText, leftAction, rightAction);
        }

        internal static void Made(TemplatedWindow window)
        {
            pending = window;
        }

        internal static void Shown(TemplatedWindow window)
        {
            if (pending == window)
            {
                pending = null;
            }
        }

        private static void Fill(string title, string message, string okText, string cancelText,
            Action okAction, Action cancelAction)
        {
            var window = pending;
            if (window == null)
            {
                return;
            }
            var model = window.DataContext as PromptWindowViewModel;
            if (model == null)
            {
                model = new PromptWindowViewModel();
                window.DataContext = model;
            }
            model.Title = title;
            model.Message = message;
            model.OkText = okText;
            model.CancelText = cancelText;
            model.OkAction = okAction;
            model.CancelAction = cancelAction;
        }
    }
}
