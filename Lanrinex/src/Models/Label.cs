/*
 * A label with a name, a color and a status; ProjectLabel wraps it with an assignment flag.
 */
using Newtonsoft.Json;
using Tordezo.LanriNex.Support;

namespace Lanrinex.Models
{
    [JsonObject]
    public class Label : BaseModel
    {
        [JsonProperty("status")]
        public ProjectLabelStatus Status { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("display_color")]
        public string DisplayColor { get; set; }
     }
}
