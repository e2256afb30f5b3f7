using System.Collections.Generic;
using System.Threading.Tasks;
using Lanrinex.Models;
using Lanrinex.Support;
using Lanrinex.ViewModels;

namespace Lanrinex.Services.Interfaces
{
	/// <summary>
	/// Time entry reads and writes, plus restarting a timer from an existing entry.
	/// </summary>
	public interface ITimeEntryService
	{
        /// <summary>
        /// Gets the time entry.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>TimeEntry</returns>
        Task<LanrinexResponse<TimeEntry>> Get(int id);

        /// <summary>
        /// Gets the time entries.
        /// </summary>
        /// <param name="page">The page number</param>
        /// <returns>The list of time entries</returns>
        Task<LanrinexResponse<List<TimeEntry>>> GetAll(int page);

        /// <summary>
        /// Gets the time entries by card.
        /// </summary>
        /// <param name="cardId">The card identifier.</param>
        /// <returns>The list of time entries</returns>
        Task<LanrinexResponse<List<TimeEntry>>> GetAllByCard(int cardId);

        /// <summary>
        /// Gets the time entries by project.
        /// </summary>
        /// <param name="projectId">The project identifier.</param>
        /// <param name="page">The page number.</param>
        /// <returns>The list of time entries</returns>
        Task<LanrinexResponse<List<TimeEntry>>> GetAllByProject(int projectId, int page);

		/// <summary>
		/// Add a new time entry or update existing
		/// </summary>
		/// <param name="timeEntryEditViewModel">The time entry</param>
		Task<LanrinexResponse<bool>> Save(TimeEntryEditViewModel timeEntryEditViewModel);

		/// <summary>
		/// Add a new time entry or update existing
		/// </summary>
		/// <param name="timeEntryEditViewModel">The card time entry</param>
		Task<LanrinexResponse<bool>> Save(CardEditTimeEntryViewModel timeEntryEditViewModel);

		/// <summary>
		/// Delete the specified time Entry.
		/// </summary>
		/// <param name="timeEntryId">Time Entry identifier.</param>
		Task<LanrinexResponse<bool>> Delete(int timeEntryId);

		/// <summary>
		/// Get the most recent timeEntries of Timers.
		/// </summary>
		Task<LanrinexResponse<List<TimeEntry>>> GetLastFromTimer();

        /// <summary>
        /// Starts the timer.
        /// </summary>
        /// <param name="timeEntryId">The time entry identifier.</param>
        /// <returns>The list of timers</returns>
        Task<LanrinexResponse<List<Timer>>> StartTimer(int timeEntryId);
    }
}
