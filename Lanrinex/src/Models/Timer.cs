/*
 * A running timer with local and UTC start times, the duration already logged, and the same
 * project, service, board and card links as TimeEntry. ValidateRequiredFields checks that a
 * project is set.
 */
using System;
using Newtonsoft.Json;
using Lanrinex.Resources;

namespace Lanrinex.Models
{
    public class Timer : BaseModel
    {
        [JsonProperty("time_start_local")]
        public DateTime? DateTimeStartLocal { get; set; }

        [JsonProperty("time_start_utc")]
        public DateTime? DateTimeStartUTC { get; set; }

        [JsonProperty("TimeEntriesDuration")]
        public int TimeEntriesDuration { get; set; }

        [JsonProperty("project")]
        public Project Project { get; set; }

        [JsonProperty("project_id")]
        public int ProjectId { get; set; }

        [JsonProperty("project_service")]
        public ProjectItem ProjectItem { get; set; }

        [JsonProperty("project_service_id")]
        public int? ProjectItemId { get; set; }

        [JsonProperty("member_id")]
        public int MemberId { get; set; }

        [JsonProperty("project_board_id")]
        public int? BoardId { get; set; }

        [JsonProperty("project_board")]
        public Board Board { get; set; }

        [JsonProperty("project_board_task_id")]
        public int? CardId { get; set; }

        [JsonProperty("project_board_task")]
        public Card Card { get; set; }

        /// <summary>
        /// When ProjectId is 0, this appends one MessageInfo with Field "ProjectId" and returns
        /// false; with ProjectId 7 it returns true and leaves Errors untouched. Errors has no
        /// initializer in BaseModel, so a list must be assigned before this runs. The object
        /// initializer uses the parameterless constructor, so the entry's Type stays
        /// default(MessageType).
        /// </summary>
        public bool ValidateRequiredFields()
        {
            bool isValid = true;

            if (ProjectId == 0)
            {
                Errors.Add(new MessageInfo
                {
                    Description = AppStrings.Expired,
                    Field = nameof(ProjectId)
                });
                isValid = false;
            }

            return isValid;
        }
    }
}
