/*
 * Pairs a Label with an assigned flag and gives the pair its own base id.
 */
using Newtonsoft.Json;

namespace Lanrinex.Models
{
    [JsonObject]
    public class ProjectLabel : BaseModel
    {
        [JsonProperty("label")]
        public Label Label { get; set; }

        [JsonProperty("is_assigned")]
        public bool IsAssigned { get; set; }
    }
}
