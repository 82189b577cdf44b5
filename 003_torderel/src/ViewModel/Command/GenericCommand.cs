/*
 * Wraps an Action<T> and an optional Predicate<T> as an ICommand, casting the parameter to T on
 * every call. With no predicate it is always executable.
 */
using System;
using System.Windows.Input;

namespace torderel.ViewModel.Command
{
    public class GenericCommand<T> : ICommand
    {
        public GenericCommand(Action<T> executeMethod, Predicate<T> canExecute = null)
        {
            this.executeMethod = executeMethod;
            this.canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            if (canExecute == null)
                return true;

            // If T is a value type, a null parameter makes this cast throw.
            return this.canExecute((T)parameter);
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            if (this.executeMethod != null)
            {
                this.executeMethod((T)parameter);
            }
        }

        private readonly Action<T> executeMethod;
        private Predicate<T> canExecute;
    }
}
