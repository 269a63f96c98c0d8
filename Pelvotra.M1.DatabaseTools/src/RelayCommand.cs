/*
 * Adapts a delegate to WPF's ICommand. Execute calls it, and CanExecute asks the optional
 * predicate and is true when none was given. CanExecuteChanged forwards to
 * CommandManager.RequerySuggested, so WPF asks again after input. ToString returns the display
 * name.
 */
using System;
using System.Windows.Input;

namespace Pelvotra.M1.DatabaseTools
{
    /// <summary>
    /// Command that runs a view-model method; CanExecute is asked again whenever WPF requeries the
    /// commands.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly string _displayName;
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(string displayName, Action<object> execute)
            : this(displayName, execute, null)
        {
        }

        public RelayCommand(string displayName, Action<object> execute, Predicate<object> canExecute)
        {
            if (execute == null)
            {
                // The action is required; the predicate may be null.
                throw new ArgumentNullException("execute");
            }
            _displayName = displayName;
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            // Handlers subscribe only to the global RequerySuggested, never to this object, so
            // there is no way to signal a change for this one command alone.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        public override string ToString()
        {
            return _displayName;
        }
    }
}
