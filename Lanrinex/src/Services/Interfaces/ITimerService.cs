using System.Collections.Generic;
using System.Threading.Tasks;
using Lanrinex.Models;
using Lanrinex.Support;
using Lanrinex.ViewModels;

namespace Lanrinex.Services.Interfaces
{
	/// <summary>
	/// Timer control; each Start overload returns the full list of active timers, so callers can
	/// replace their list rather than merge into it.
	/// </summary>
	public interface ITimerService
	{
		/// <summary>
		/// Get all Timers.
		/// </summary>
		Task<LanrinexResponse<List<Timer>>> GetTimers();

		/// <summary>
		/// Stop the specified timer of the user.
		/// </summary>
		/// <param name="timerId">Timer identifier.</param>
		Task<LanrinexResponse<bool>> Stop(int timerId);

		/// <summary>
		/// Delete the specified timer of the user.
		/// </summary>
		/// <param name="id">Timer identifier.</param>
		Task<LanrinexResponse<bool>> Delete(int id);

        /// <summary>
        /// Creates a new timer
        /// </summary>
        /// <param name="timerViewModel">The timer view model</param>
        /// <returns>The list of active timers</returns>
        Task<LanrinexResponse<List<Timer>>> Start(TimerViewModel timerViewModel);

        /// <summary>
        /// Creates a new timer
        /// </summary>
        /// <param name="timerEditViewModel">The timer view model</param>
        /// <returns>The list of active timers</returns>
        Task<LanrinexResponse<List<Timer>>> Start(TimerEditViewModel timerEditViewModel);

        /// <summary>
        /// Starts the timer
        /// </summary>
        /// <param name="timer">The timer</param>
        /// <returns>The list of active timers</returns>
        Task<LanrinexResponse<List<Timer>>> Start(Timer timer);
    }
}
