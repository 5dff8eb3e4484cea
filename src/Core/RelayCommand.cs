/*
 * ICommand that wraps delegates. CanExecuteChanged is forwarded to
 * CommandManager.RequerySuggested, so WPF re-queries CanExecute on its own triggers, and a null
 * canExecute means the command is always enabled.
 */
using System;

namespace winBundle.Core
{
    using System.Windows.Input;

    class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }
}
