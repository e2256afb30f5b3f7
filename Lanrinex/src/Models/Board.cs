/*
 * A project board with its title, status, last access time, owning project and lists, mapped to
 * JSON keys by Newtonsoft.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Tordezo.LanriNex.Support;

namespace Lanrinex.Models
{
    public class Board : BaseModel
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("status")]
        public ProjectBoardStatus Status { get; set; }

        [JsonProperty("last_access_date")]
        public DateTime? LastAccessDate { get; set; }

        [JsonProperty("project")]
        public Project Project { get; set; }

        [JsonProperty("project_board_lists")]
        public List<BoardList> ProjectBoardLists { get; set; }

        /// <summary>
        /// Status of the board
        /// </summary>
        public enum ProjectBoardStatus
        {
            /// <summary>
            /// The explicit numbers pin each status's integer value, and no member uses 1, so
            /// renumbering would change what stored values mean.
            /// </summary>
            Active = 0,
            Closed = 2,
            SystemClosed = 3,
            Pending = 4
        }
    }
}
