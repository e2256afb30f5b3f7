/*
 * An ordered project item with a code and a description; TimeEntry and Timer link it under
 * "project_service".
 */
using Newtonsoft.Json;

namespace Lanrinex.Models
{
    public class ProjectItem : BaseModel
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("order")]
        public int Order { get; set; }
    }
}
