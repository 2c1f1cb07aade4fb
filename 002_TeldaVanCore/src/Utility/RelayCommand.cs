/*
 * Wraps delegates as a WPF ICommand: Execute calls the execute delegate, and CanExecute is true
 * whenever no predicate was given.
 */
using System;
using System.Windows.Input;

namespace TeldaVan.Core.Utility
{
    public class RelayCommand : ICommand
    {
        readonly Action<object> _execute;
        readonly Func<object, bool> _canExecute;

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Handlers are forwarded to CommandManager.RequerySuggested, so WPF asks CanExecute again
        /// on its own requery events.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(object parameter) => _execute(parameter);
    }
}
