/*
 * One logged stretch of work: total and billable minutes, working and creation dates, optional
 * start and end times, and links to the project, service, board, card and user, as both objects
 * and ids.
 */
using System;
using Newtonsoft.Json;

namespace Lanrinex.Models
{
    public class TimeEntry : BaseModel
    {
        public TimeEntry()
        {
        }

        [JsonProperty("minutes")]
        public int Minutes { get; set; }

        /// <summary>
        /// BillableMinutes is stored apart from Minutes and is not derived from it here.
        /// </summary>
        [JsonProperty("billable_minutes")]
        public int BillableMinutes { get; set; }

        [JsonProperty("creation_date")]
        public DateTime CreationDate { get; set; }

        [JsonProperty("working_date")]
        public DateTime WorkingDate { get; set; }

        [JsonProperty("note")]
        public string Note { get; set; }

        [JsonProperty("project")]
        public Project Project { get; set; }

        /// <summary>
        /// ProjectId is a plain int, so a missing project reads as 0, while the service, board and
        /// card ids are nullable and stay null when absent.
        /// </summary>
        [JsonProperty("project_id")]
        public int ProjectId { get; set; }

        [JsonProperty("project_service")]
        public ProjectItem ProjectItem { get; set; }

        [JsonProperty("project_service_id")]
        public int? ProjectItemId { get; set; }

        [JsonProperty("project_board")]
        public Board Board { get; set; }

        [JsonProperty("project_board_id")]
        public int? BoardId { get; set; }

        [JsonProperty("project_board_task")]
        public Card Card { get; set; }

        [JsonProperty("project_board_task_id")]
        public int? CardId { get; set; }

        [JsonProperty("member_id")]
        public int MemberId { get; set; }

        [JsonProperty("start_time")]
        public DateTime? StartTime { get; set; }

        [JsonProperty("end_time")]
        public DateTime? EndTime { get; set; }

        [JsonProperty("userprofile")]
        public User User { get; set; }
    }
}
