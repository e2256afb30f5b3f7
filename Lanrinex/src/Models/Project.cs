/*
 * A project with its customer, owning company, color, billing method, boards and the permission
 * flags the server sends.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Lanrinex.ViewModels;
using Tordezo.LanriNex.Support;

namespace Lanrinex.Models
{
    public class Project : BaseModel
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("customer_id")]
        public int? CustomerId { get; set; }

        [JsonProperty("customer_name")]
        public string CustomerName { get; set; }

        /// <summary>
        /// The key is "Organization" with a capital O, while User stores only an int company id
        /// under "organization".
        /// </summary>
        [JsonProperty("Organization")]
        public Company Company { get; set; }

        [JsonProperty("display_color")]
        public string DisplayColor { get; set; }

        [JsonProperty("billing_method")]
        public ProjectBillingMethod BillingMethod { get; set; }

        /// <summary>
        /// Compares the enum with the literal 0, so every billing method whose underlying value is
        /// not 0 counts as billable, and default(ProjectBillingMethod) gives false. Because it has
        /// no setter, Newtonsoft can write it but cannot read it back.
        /// </summary>
        public bool IsBillable => BillingMethod != 0;

        [JsonProperty("project_boards")]
        public List<Board> Boards { get; set; }
       
        [JsonProperty("can_edit")]
        public bool CanEdit { get; set; }

        [JsonProperty("can_duplicate")]
        public bool CanDuplicate { get; set; }

        [JsonProperty("can_invoice_project")]
        public bool CanInvoiceProject { get; set; }

        [JsonProperty("can_invoice_client")]
        public bool CanInvoiceClient { get; set; }

        [JsonProperty("can_delete")]
        public bool CanDelete { get; set; }
    }
}
