/*
 * One column of a board, holding the parent ids together with flat copies of board and project
 * fields (title, name, color, billable flag), an optional full Board object and its cards. The ids
 * are nullable, so a list without a board or project reads as null rather than 0.
 */
using System.Collections.Generic;
using Tordezo.LanriNex.Support;
using Lanrinex.Models;
using Newtonsoft.Json;

namespace Lanrinex.Models
{
    public class BoardList : BaseModel
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("order")]
        public int Order { get; set; }

        [JsonProperty("color")]
        public string Color { get; set; }

        [JsonProperty("board_id")]
        public int? BoardId { get; set; }

        [JsonProperty("board_title")]
        public string BoardTitle { get; set; }

        [JsonProperty("project_id")]
        public int? ProjectId { get; set; }

        [JsonProperty("project_name")]
        public string ProjectName { get; set; }

        [JsonProperty("project_is_billable")]
        public bool ProjectIsBillable { get; set; }

        [JsonProperty("project_color")]
        public string ProjectColor { get; set; }

        [JsonProperty("board")]
        public Board Board { get; set; }

        [JsonProperty("board_list_status")]
        public ProjectBoardListStatus ProjectBoardListStatus { get; set; }

        /// <summary>
        /// Cards arrive under the "board_tasks" key, and each Card can point back through its
        /// BoardList property.
        /// </summary>
        [JsonProperty("board_tasks")]
        public List<Card> Cards { get; set; }
    }
}
