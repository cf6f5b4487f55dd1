using System;
using System.Diagnostics;
using System.Windows.Input;

namespace EVDEVAN.Core.WPF
{
    /// <summary>
    /// Please see http://msdn.microsoft.com/en-us/library/ms752308.aspx#relaycommand.
    /// This is a utility class that allows us to specify what the system should do with
    /// a WPF 'button', and handles the CanExecuteChanged events that are supposed to fire
    /// when the expected behavior changes.  This leads to 'greying out' of buttons and the
    /// like in difficult to write ways otherwise.
    /// 
    /// This is typically if you have multiple buttons (eg in a toolbar) that set the state
    /// of an enumerated 'option' - you mark all but the current value as executable,
    /// and when you switch the state (eg after hitting the correct button that calls the
    /// Execute function), the CanExecuteChanged event is given with a null value so that
    /// that visual system is reset on all options.
    /// </summary>
    public class RelayCommand : ICommand 
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute) : this(execute, null) {}

        public RelayCommand(Action<object> execute, Predicate<object> canExecute) 
        {
            // execute is required. canExecute may be null.
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            this._execute = execute;
            this._canExecute = canExecute;
        }
 
        [DebuggerStepThrough]
        public bool CanExecute(object parameter) 
        {
            // With no predicate, the command can always execute.
            return _canExecute == null ? true : _canExecute(parameter);
        }

        /// <summary>
        /// Handlers are passed to CommandManager.RequerySuggested, which WPF raises on its own
        /// input and focus heuristics, and which keeps only weak references. A subscriber must hold
        /// its own reference to the delegate.
        /// </summary>
        public event EventHandler CanExecuteChanged 
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
 
        public void Execute(object parameter) 
        {
            _execute(parameter);
        }
    }
}
