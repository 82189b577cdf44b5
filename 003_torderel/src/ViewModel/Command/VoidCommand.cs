/*
 * Wraps a parameterless Action as an ICommand that is always executable. Execute ignores its
 * parameter and does nothing when the action is null.
 */
using System;
using System.Windows.Input;

namespace torderel.ViewModel.Command
{
    public class VoidCommand : ICommand
    {
        public VoidCommand(Action executeMethod)
        {
            this.executeMethod = executeMethod;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            if (this.executeMethod != null)
                this.executeMethod();
        }

        Action executeMethod;
    }
}
