/*
 * Wraps a delegate and an optional predicate as an ICommand, so a bound control runs the delegate
 * and asks the predicate whether it may run.
 */
using System;
using System.Windows.Input;

namespace Renvarel.Wpf.Commands
{
    public class RelayCommand : ICommand
    {
        protected readonly Action<object> _Delegate;
        protected Predicate<object> _CanExecute;

        protected RelayCommand() { }
        public RelayCommand(Action<object> task)
            : this(task, null)
        {
        }
        public RelayCommand(Action<object> task, Predicate<object> canExecute)
        {
            _Delegate = task;
            _CanExecute = canExecute;
        }

        public virtual void Execute(object parameter)
        {
            _Delegate(parameter);
        }

        public void SetCanExecute(Predicate<object> canExecute)
        {
            _CanExecute = canExecute;
        }

        /// <summary>
        /// Handlers are forwarded to CommandManager.RequerySuggested, so they fire when WPF
        /// re-queries commands, not when SetCanExecute swaps the predicate.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        [System.Diagnostics.DebuggerStepThrough]
        public virtual bool CanExecute(object parameter)
        {
            // With no predicate the command can always execute.
            return _CanExecute == null
                || _CanExecute(parameter);
        }
    }
}
