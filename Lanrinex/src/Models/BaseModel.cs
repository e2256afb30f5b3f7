/*
 * Shared base that gives models an id, a version and an error list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Lanrinex.Models
{
    [JsonObject]
    public class BaseModel
    {
        public List<MessageInfo> Errors;

        [JsonProperty("id")]
        public int ID { get; set; }

        [JsonProperty("version")]
        public int Version { get; set; }

        /// <summary>
        /// Unsaved objects keep the default id 0.
        /// </summary>
        public bool IsNew => ID == 0;
    }
}
