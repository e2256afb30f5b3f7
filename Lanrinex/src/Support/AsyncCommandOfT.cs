/*
 * Adapts an async delegate that takes a typed parameter to ICommand for XAML bindings. The
 * explicit ICommand members cast the object parameter to T and go through the typed CanExecute and
 * ExecuteAsync. Execute does not await the task and leaves it to FireAndForgetSafeAsync.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Lanrinex.Support.Interfaces;

namespace Lanrinex.Support
{
    /// <summary>
    /// AsyncCommand whose task takes the command parameter, cast to T.
    /// </summary>
    public class AsyncCommand<T> : IAsyncCommand<T>
    {
        private readonly Func<T, Task> _execute;
        private readonly Func<T, bool> _canExecute;

        public event EventHandler CanExecuteChanged;

        public AsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(T parameter) => _canExecute?.Invoke(parameter) ?? true;

        public async Task ExecuteAsync(T parameter)
        {
            if (CanExecute(parameter))
            {
                await _execute(parameter);
            }
        }

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// The cast throws when the bound parameter is not a T, or when it is null and T is a value
        /// type.
        /// </summary>
        bool ICommand.CanExecute(object parameter) => CanExecute((T)parameter);

        void ICommand.Execute(object parameter) => ExecuteAsync((T)parameter).FireAndForgetSafeAsync();
    }
}
