/*
 * Implements ICommand by handing work to two settable delegates. Without a CanExecuteFunc every
 * parameter can execute, and without an ExecuteAction Execute does nothing, so both can be
 * assigned after construction.
 */
using System;
using System.Windows.Input;

namespace belsatra.ViewModels.Common
{
    public class DelegateCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public Action<object> ExecuteAction { get; set; }

        public Func<object, bool> CanExecuteFunc { get; set; }

        public bool CanExecute(object parameter)
        {
            if (CanExecuteFunc == null)
            {
                return true;
            }
            return CanExecuteFunc(parameter);
        }

        public void Execute(object parameter)
        {
            if (ExecuteAction != null)
            {
                ExecuteAction(parameter);
            }
        }
    }
}
