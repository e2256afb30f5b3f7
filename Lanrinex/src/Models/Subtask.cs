/*
 * A subtask under a card with its description in two forms, a status, an avatar and an assigned
 * user. BoardCardId comes from "project_board_task_id", the same key that Checklist and Note read
 * as CardId.
 */
using Newtonsoft.Json;
using Tordezo.LanriNex.Support;

namespace Lanrinex.Models
{
    public class Subtask : BaseModel
    {
        public Subtask()
        {
        }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("raw_description")]
        public string RawDescription { get; set; }

        [JsonProperty("status")]
        public CardSubtaskStatus Status { get; set; }

        [JsonProperty("avatar_url")]
        public string AvatarUrl { get; set; }

        [JsonProperty("subtask_member")]
        public User User { get; set; }

        [JsonProperty("project_board_task_id")]
        public int BoardCardId { get; set; }
    }
}
