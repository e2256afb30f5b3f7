/*
 * A note on a card with its author, member id, creation time, and both Content and RawContent. It
 * is tied to its card through "project_board_task_id".
 */
using System;
using Newtonsoft.Json;

namespace Lanrinex.Models
{
    public class Note : BaseModel
    {
        [JsonProperty("card_note_member")]
        public User Member { get; set; }

        [JsonProperty("user_company_id")]
        public int UserCompany_Id { get; set; }

        [JsonProperty("creation_date")]
        public DateTime CreationDate { get; set; }

        [JsonProperty("content")]
        public string Content { get; set; }

        [JsonProperty("raw_content")]
        public string RawContent { get; set; }

        [JsonProperty("project_board_task_id")]
        public int CardId { get; set; }
    }
}
