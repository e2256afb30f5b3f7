/*
 * Device registration data with camelCase keys. It does not derive from BaseModel, so it has no
 * id, version or errors, and Tags starts as an empty list.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
namespace Lanrinex.Models
{
    public class DeviceInstallation
    {
        [JsonProperty("installationId")]
        public String InstallationId { get; set; }

        [JsonProperty("platform")]
        public String Platform { get; set; }

        [JsonProperty("pushChannel")]
        public String PushChannel { get; set; }

        [JsonProperty("tags")]
        public List<String> Tags { get; set; } = new List<string>();
    }
}
