/*
 * Wraps a User with flags that show whether the member is assigned and whether the member is
 * active.
 */
using Newtonsoft.Json;

namespace Lanrinex.Models
{
    [JsonObject]
    public class ProjectMember : BaseModel
    {
        [JsonProperty("member")]
        public User Member { get; set; }

        [JsonProperty("is_assigned")]
        public bool IsAssigned { get; set; }

        [JsonProperty("is_active")]
        public bool IsActive { get; set; }
    }
}
