using System;
using System.Windows.Input;

namespace DSATray.ViewModels
{
    /// <summary>
    /// A command that runs its action; it can always execute.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        public Action CommandAction { get; set; }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return CommandAction != null;
        }

        public void Execute(object parameter)
        {
            CommandAction?.Invoke();
        }
    }
}
