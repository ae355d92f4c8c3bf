/*
 * Wraps a delegate as a WPF ICommand. Execute passes its parameter to the stored action, and
 * CanExecute asks the optional predicate.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace CpuCores.Steam
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// Only the action is required. A null predicate is allowed and makes CanExecute return
        /// true for every parameter.
        /// </summary>
        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Nothing raises this event here. Subscribers go straight onto
        /// CommandManager.RequerySuggested, so WPF re-queries CanExecute whenever it suggests a
        /// requery.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameters)
        {
            return _canExecute == null || _canExecute(parameters);
        }

        public void Execute(object parameters)
        {
            _execute(parameters);
        }
    }
}
