// Stand-in for the maker's shared WPF UI library: the warning dialog.
using System.Windows;
using CommonStylesLib.BaseControls;

namespace CommonStylesLib.MsgWindows
{
    /// <summary>
    /// A message dialog like <see cref="PromptWindow"/>, framed in the warning colour
    /// (WindowDictionary.xaml). OK (left) closes it with DialogResult true, cancel (right) with
    /// false.
    /// </summary>
    public class WarningWindow : TemplatedWindow
    {
        static WarningWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WarningWindow),
                new FrameworkPropertyMetadata(typeof(WarningWindow)));
        }

        public WarningWindow()
        {
            DataContext = new PromptWindowViewModel();
        }
    }
}
