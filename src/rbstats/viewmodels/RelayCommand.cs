/*
 * Adapts delegates to WPF's ICommand: Execute calls the given action, and CanExecute asks the
 * optional predicate, counting as true when there is none. CanExecuteChanged hooks
 * CommandManager.RequerySuggested, so WPF re-queries availability on its own rather than on a call
 * from this class.
 */
using System;
using System.Windows.Input;

namespace ElteNo.rbstats.viewmodels
{
    class RelayCommand : ICommand
    {
        #region ICommand Members  

        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null) {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter) {
            return this._canExecute == null || this._canExecute(parameter);
        }

        public void Execute(object parameter) {
            _execute(parameter);
        }

        public event EventHandler CanExecuteChanged {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        #endregion


    }
}
