/*
 * Holds one stored search term together with the base id.
 */
using Newtonsoft.Json;

namespace Lanrinex.Models
{
    public class RecentSearchTerms : BaseModel
    {
        [JsonProperty("search_term")]
        public string SearchTerm { get; set; }
    }
}
