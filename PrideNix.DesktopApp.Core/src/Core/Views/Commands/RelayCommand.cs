/*
 * Wraps a pair of delegates as a WPF command, so a view model can bind actions and their enabled
 * state to buttons without a dedicated command class per action.
 */
using System;
using System.Windows.Input;

namespace PrideNix.DesktopApp.Core.Views.Commands
{
    public class RelayCommand : ICommand
    {
        private Action<object> execute;
        private Func<object, bool> canExecute;
        /// <summary>
        /// Forwarding to CommandManager.RequerySuggested lets WPF re-query CanExecute on its own
        /// after input and focus changes, without the command raising any event itself.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }

        public RelayCommand(Action<object> execute)
        {
            this.execute = execute;
            this.canExecute = (object obj) => true;
        }

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            // A null predicate, which the second constructor allows, means the command is always
            // enabled.
            return this.canExecute == null || this.canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            this.execute(parameter);
        }
    }
}
