// Stand-in for the maker's shared WPF UI library: the message window base. Its template
// (WindowDictionary.xaml) shows the title, message and button texts of the PromptWindowViewModel
// in its DataContext, then its own content, above an OK (left) and a cancel (right) button.
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using CommonStylesLib.Common;
using CommonStylesLib.MsgWindows;

namespace CommonStylesLib.BaseControls
{
    /// <summary>
    /// A dialog window over a <see cref="PromptWindowViewModel"/> DataContext. The left button runs
    /// the model's OkAction and closes with DialogResult true; the right button runs CancelAction
    /// and closes with false. A button whose text is null is not shown.
    /// </summary>
    public class TemplatedWindow : Window
    {
        private ButtonBase okButton;
        private ButtonBase cancelButton;

        static TemplatedWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TemplatedWindow),
                new FrameworkPropertyMetadata(typeof(TemplatedWindow)));
        }

        public TemplatedWindow()
        {
            // MsgWindowManager fills the window made last and not yet shown.
            MsgWindowManager.Made(this);
            Loaded += (sender, e) => MsgWindowManager.Shown(this);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (okButton != null)
            {
                okButton.Click -= OkButton_Click;
            }
            if (cancelButton != null)
            {
                cancelButton.Click -= CancelButton_Click;
            }
            okButton = GetTemplateChild("PART_OkButton") as ButtonBase;
            cancelButton = GetTemplateChild("PART_CancelButton") as ButtonBase;
            if (okButton != null)
            {
                okButton.Click += OkButton_Click;
            }
            if (cancelButton != null)
            {
                cancelButton.Click += CancelButton_Click;
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            var model = DataContext as PromptWindowViewModel;
            CloseWith(true, model?.OkAction);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            var model = DataContext as PromptWindowViewModel;
            CloseWith(false, model?.CancelAction);
        }

        /// <summary>
        /// Runs the button's action, then closes: with the given DialogResult when shown by
        /// ShowDialog, plainly when shown by Show (which has no DialogResult).
        /// </summary>
        private void CloseWith(bool result, Action action)
        {
            action?.Invoke();
            try
            {
                DialogResult = result;
            }
            catch (InvalidOperationException)
            {
                Close();
            }
        }
    }
}
