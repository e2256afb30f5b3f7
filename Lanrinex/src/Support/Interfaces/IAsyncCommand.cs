using System.Threading.Tasks;
using System.Windows.Input;

namespace Lanrinex.Support.Interfaces
{
    /// <summary>
    /// Represents a command whose execution can be represented asynchronously
    /// </summary>
    public interface IAsyncCommand : ICommand
    {
        /// <summary>
        /// Executes the command asynchronously
        /// </summary>
        /// <returns></returns>
        Task ExecuteAsync();

        /// <summary>
        /// Determines whether this command can execute in its current state
        /// </summary>
        /// <returns></returns>
        bool CanExecute();
    }
}
