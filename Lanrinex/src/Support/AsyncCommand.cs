using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Lanrinex.Support.Interfaces;

namespace Lanrinex.Support
{
    /// <summary>
    /// Command over a Task. It runs only while canExecute (none means always) allows it; Execute
    /// hands the task to FireAndForgetSafeAsync so an exception is shown as a message.
    /// </summary>
    public class AsyncCommand : IAsyncCommand
    {
        private readonly Func<Task> _execute;
        private readonly Func<bool> _canExecute;

        public event EventHandler CanExecuteChanged;

        public AsyncCommand(Func<Task> execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute() => _canExecute?.Invoke() ?? true;

        public async Task ExecuteAsync()
        {
            if (CanExecute())
            {
                await _execute();
            }
        }

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        bool ICommand.CanExecute(object parameter) => CanExecute();

        void ICommand.Execute(object parameter) => ExecuteAsync().FireAndForgetSafeAsync();
    }
}
