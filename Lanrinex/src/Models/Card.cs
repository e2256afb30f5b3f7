/*
 * Card models one task on a board list with dates, labels, members, timer data and priority.
 * ProjectBoardCardPriorityExtension turns a priority into a display color and an AppStrings name.
 * Nested objects and their ids sit side by side under separate keys, such as BoardList with
 * BoardListId and Labels with AssignedLabelIds.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Lanrinex.Resources;
using Lanrinex.ViewModels;

namespace Lanrinex.Models
{
    public class Card : BaseModel
    {
        /// <summary>
        /// Three of the four collections start empty so callers can add to them without a null
        /// check. AssignedLabelIds is not created here and stays null until it is set or
        /// deserialized. By default Newtonsoft fills an existing list in place, but an explicit
        /// null in the JSON replaces it with null.
        /// </summary>
        public Card()
        {
            Labels = new List<Label>();
            Members = new List<User>();
            AssignedMemberIds = new List<int>();
        }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("project_board_task_status")]
        public ProjectBoardCardStatus Status { get; set; }

        [JsonProperty("members_count")]
        public int MembersCount { get; set; }

        [JsonProperty("sequence_number")]
        public int SequenceNumber { get; set; }

        [JsonProperty("display_sequence_number")]
        public bool DisplaySequenceNumber { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("raw_description")]
        public string RawDescription { get; set; }

        [JsonProperty("board_list_id")]
        public int BoardListId { get; set; }

        [JsonProperty("board_list")]
        public BoardList BoardList { get; set; }

        [JsonProperty("project_item_id")]
        public int? ProjectItemId { get; set; }
        [JsonProperty("project_item")]
        public ProjectItem ProjectItem { get; set; }

        [JsonProperty("due_date")]
        public DateTime? DueDate { get; set; }

        [JsonProperty("planned_start_date")]
        public DateTime? StartDate { get; set; }

        [JsonProperty("done_date")]
        public DateTime? DoneDate { get; set; }

        /// <summary>
        /// This property has no JsonProperty attribute, so Newtonsoft uses the C# name
        /// "CardDateType" as its key.
        /// </summary>
        public CardDateType CardDateType { get; set; }

        [JsonProperty("labels")]
        public List<Label> Labels { get; set; }

        [JsonProperty("label_ids")]
        public List<int> AssignedLabelIds { get; set; }

        [JsonProperty("members")]
        public List<User> Members { get; set; }

        [JsonProperty("member_ids")]
        public List<int> AssignedMemberIds { get; set; }

        [JsonProperty("timer_id")]
        public int? TimerId { get; set; }

        [JsonProperty("timer_time_start_local")]
        public DateTime? TimerStartTime { get; set; }

        [JsonProperty("timer_time_start_utc")]
        public DateTime? TimerStartTimeUtc { get; set; }

        [JsonProperty("order")]
        public int? Order { get; set; }

        /// <summary>
        /// The key is "Priority" with a capital P, unlike the snake_case keys around it.
        /// </summary>
        [JsonProperty("Priority")]
        public ProjectBoardCardPriority Priority { get; set; }
    }

    public static class ProjectBoardCardPriorityExtension
    {
        /// <summary>
        /// Maps each priority to a hex color string. Any value outside the five named members, such
        /// as a cast (ProjectBoardCardPriority)99, falls to the default branch and gets the same
        /// grey as None.
        /// </summary>
        public static string GetColor(this ProjectBoardCardPriority self)
        {
            switch(self)
            {
                case ProjectBoardCardPriority.None:
                    return "#bfbfbf";
                case ProjectBoardCardPriority.Low:
                    return "#17a2b8"; // info
                case ProjectBoardCardPriority.Normal:
                    return "#28a745"; // success
                case ProjectBoardCardPriority.Medium:
                    return "#ffc107"; // warning
                case ProjectBoardCardPriority.High:
                    return "#dc3545"; // danger
                default:
                    return "#bfbfbf";
            }
        }

        /// <summary>
        /// Returns the AppStrings text for the priority. Unknown values get the None text, in the
        /// same way GetColor falls back to grey.
        /// </summary>
        public static string GetName(this ProjectBoardCardPriority self)
        {
            switch (self)
            {
                case ProjectBoardCardPriority.None:
                    return Lanrinex.Resources.AppStrings.PriorityFlag_None;
                case ProjectBoardCardPriority.Low:
                    return Lanrinex.Resources.AppStrings.PriorityFlag_Low; // info
                case ProjectBoardCardPriority.Normal:
                    return Lanrinex.Resources.AppStrings.PriorityFlag_Normal; // success
                case ProjectBoardCardPriority.Medium:
                    return Lanrinex.Resources.AppStrings.PriorityFlag_Medium; // warning
                case ProjectBoardCardPriority.High:
                    return Lanrinex.Resources.AppStrings.PriorityFlag_High; // danger
                default:
                    return Lanrinex.Resources.AppStrings.PriorityFlag_None;
            }
        }
    }

}
