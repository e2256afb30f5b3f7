/*
 * Describes one file attached to a card, read from and written to JSON by Newtonsoft, with the id,
 * version and error list coming from BaseModel. The JSON key decides the match, not the C# name,
 * so keys such as "attachement_url" must keep their spelling.
 */
using Newtonsoft.Json;
using System;

namespace Lanrinex.Models
{
    public class Attachment : BaseModel
    {
        [JsonProperty("preview_url")]
        public string PreviewUrl { get; set; }

        /// <summary>
        /// Uses the "project_board_task" wire name, which these models map to what the code calls a
        /// Card.
        /// </summary>
        [JsonProperty("project_board_task_attachement_id")]
        public int ProjectBoardCardAttachment_Id { get; set; }

        [JsonProperty("attachement_url")]
        public string AttachementUrl { get; set; }

        [JsonProperty("file_type")]
        public string FileType { get; set; }

        [JsonProperty("file_size")]
        public long FileSize { get; set; }

        [JsonProperty("display_name")]
        public string DisplayName { get; set; }

        [JsonProperty("upload_date")]
        public DateTime UploadDate { get; set; }

        [JsonProperty("visible_to_customer")]
        public bool VisibleToCustomer { get; set; }

        [JsonProperty("attachment_member")]
        public User Member { get; set; }

        [JsonProperty("company")]
        public Company Company { get; set; }

        [JsonProperty("is_cover")]
        public bool IsCover { get; set; }

        [JsonProperty("file_name")]
        public string FileName { get; set; }
    }
}
