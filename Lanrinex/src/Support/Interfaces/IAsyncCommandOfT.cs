using System.Threading.Tasks;
using System.Windows.Input;

namespace Lanrinex.Support.Interfaces
{
    /// <summary>
    /// Represents a command whose execution can be represented asynchronously
    /// </summary>
    public interface IAsyncCommand<T> : ICommand
    {
        /// <summary>
        /// Asynchronous method to invoke when executing
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        Task ExecuteAsync(T parameter);

        /// <summary>
        /// An evaluation function that determines if the command can be executed
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        bool CanExecute(T parameter);
    }
}
