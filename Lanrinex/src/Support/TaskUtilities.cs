/*
 * Lets a task run without the caller awaiting it, showing any exception as a user message.
 */
namespace Lanrinex.Support
{
    using System;
    using System.Threading.Tasks;
    using Services;

    public static class TaskUtilities
    {
        /// <summary>
        /// Being async void, this returns to the caller at the first await that does not complete
        /// at once.
        /// </summary>
        public static async void FireAndForgetSafeAsync(this Task task)
        {
            try
            {
                await task;
            }
            catch (Exception ex)
            {
                var navigationService = new NavigationService();
                navigationService.DisplayMessage(ex.Message);
            }
        }
    }
}
