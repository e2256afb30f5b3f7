/*
 * One checklist entry with a title, a position, a completion flag and the id of its owning
 * Checklist, matching Checklist.ChecklistItems.
 */
using Newtonsoft.Json;

namespace Lanrinex.Models
{
    public class ChecklistItem : BaseModel
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("order")]
        public int Order { get; set; }

        [JsonProperty("checklist_id")]
        public int ChecklistId { get; set; }

        [JsonProperty("is_completed")]
        public bool IsCompleted { get; set; }
    }
}
