// Stand-in for the maker's shared WPF UI library: what a message window shows and does.
using System;
using System.ComponentModel;

namespace CommonStylesLib.MsgWindows
{
    /// <summary>
    /// Title, message and the two buttons of a message window (PromptWindow, WarningWindow or any
    /// TemplatedWindow). The OK button is the left one and closes with DialogResult true; the
    /// cancel button is the right one and closes with false. A null text leaves that button out; a
    /// button's action, when set, runs before the window closes.
    /// </summary>
    public class PromptWindowViewModel : INotifyPropertyChanged
    {
        private string title;
        private string message;
        private string okText;
        private string cancelText;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                RaisePropertyChanged(nameof(Message));
            }
        }

        /// <summary>
        /// Text of the left button (DialogResult true); null hides it.
        /// </summary>
        public string OkText
        {
            get { return okText; }
            set
            {
                okText = value;
                RaisePropertyChanged(nameof(OkText));
            }
        }

        /// <summary>
        /// Text of the right button (DialogResult false); null hides it.
        /// </summary>
        public string CancelText
        {
            get { return cancelText; }
            set
            {
                cancelText = value;
                RaisePropertyChanged(nameof(CancelText));
            }
        }

        /// <summary>
        /// Runs when the left button is clicked, before the window closes.
        /// </summary>
        public Action OkAction { get; set; }

        /// <summary>
        /// Runs when the right button is clicked, before the window closes.
        /// </summary>
        public Action CancelAction { get; set; }

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
