/*
 * A customer record that holds only a name beyond the base id.
 */
using Newtonsoft.Json;

namespace Lanrinex.Models
{
    public class Customer : BaseModel
    {
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
