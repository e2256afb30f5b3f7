/*
 * Flat carrier for one time entry: minutes and billable minutes, dates, a note and a user.
 * Project, project item, board and card are each held as an object, as an ID and as a name, and
 * the names and the billable flag are settable only within the assembly.
 */
using Lanrinex.Models;

namespace Lanrinex.DataTransferObjects
{
    public class TimeEntryDTO
    {
        public int Minutes { get; set; }

        public int BillableMinutes { get; set; }

        public System.DateTime CreationDate { get; set; }

        public System.DateTime WorkingDate { get; set; }

        public string Note { get; set; }

        public Project Project { get; set; }

        public int ProjectId { get; set; }

        public string ProjectName { get; internal set; }

        public ProjectItem ProjectItem { get; set; }

        /// <summary>
        /// Item, board and card IDs are nullable, so they can be absent; ProjectId and MemberId are
        /// not.
        /// </summary>
        public int? ProjectItemId { get; set; }

        public string ProjectItemName { get; internal set; }

        public Board Board { get; set; }

        public int? BoardId { get; set; }

        public string BoardName { get; internal set; }

        public Card Card { get; set; }

        public int? CardId { get; set; }

        public string CardName { get; internal set; }

        public int MemberId { get; set; }

        public bool ProjectIsBillable { get; internal set; }

        public System.DateTime? StartTime { get; set; }

        public System.DateTime? EndTime { get; set; }

        public User User { get; set; }

        public int ID { get; set; }

        public int Version { get; set; }

        /// <summary>
        /// IsNew is true exactly when ID is 0, as it is right after construction.
        /// </summary>
        public bool IsNew { get { return this.ID == 0; } }

        public TimeEntryDTO()
        {
        }
    }
}
