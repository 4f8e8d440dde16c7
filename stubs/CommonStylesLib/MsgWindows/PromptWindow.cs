// Stand-in for the maker's shared WPF UI library: the prompt dialog.
using CommonStylesLib.BaseControls;

namespace CommonStylesLib.MsgWindows
{
    /// <summary>
    /// A message dialog; its texts and actions are set on the <see cref="PromptWindowViewModel"/>
    /// it starts with as DataContext. OK (left) closes it with DialogResult true, cancel (right)
    /// with false.
    /// </summary>
    public class PromptWindow : TemplatedWindow
    {
        public PromptWindow()
        {
            DataContext = new PromptWindowViewModel();
        }
    }
}
