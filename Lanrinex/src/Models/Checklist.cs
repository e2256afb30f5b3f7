/*
 * A checklist on a card, identified by CardId from the "project_board_task_id" key, with ordered
 * items.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Lanrinex.Models
{
    public class Checklist : BaseModel
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("order")]
        public int Order { get; set; }

        [JsonProperty("project_board_task_id")]
        public int CardId { get; set; }

        /// <summary>
        /// This list has no initializer, so it is null when the key is absent.
        /// </summary>
        [JsonProperty("checklist_items")]
        public List<ChecklistItem> ChecklistItems { get; set; }
    }
}
