using System;
using System.Windows.Input;

namespace Shared.Commands
{
    // Helper for command bindings
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> m_Execute;
        private readonly Func<object, bool> m_CanExecute;

        /// <summary>
        /// Routed through CommandManager.RequerySuggested, so bound controls re-query CanExecute
        /// whenever WPF suggests it.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Initializes a new instance of <see cref="DelegateCommand"/>.
        /// </summary>
        /// <param name="execute">The action to execute.</param>
        /// <param name="canExecute">The method to determine if the command can execute.</param>
        public DelegateCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            m_Execute = execute ?? throw new ArgumentNullException(nameof(execute));
            m_CanExecute = canExecute;
        }

        /// <summary>
        /// Explicit implementation, so callers need an ICommand reference. A null canExecute always
        /// allows execution.
        /// </summary>
        bool ICommand.CanExecute(object parameter)
        {
            return m_CanExecute == null || m_CanExecute(parameter);
        }

        void ICommand.Execute(object parameter)
        {
            m_Execute(parameter);
        }
    }
}
