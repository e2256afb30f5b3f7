using Newtonsoft.Json;

namespace Lanrinex.ViewModels
{
    /// <summary>
    /// Storage quota read from JSON with snake_case keys; every size is in bytes.
    /// RemainingStorageSpace clamps at zero, e.g. max 100, used 120 gives 0 rather than -20. It
    /// ignores IsStorageUnlimited, so check that flag first.
    /// </summary>
    public class AttachmentStorageInformation
    {
        /// <summary>
        /// Gets or sets the maximum storage space.
        /// </summary>
        /// <value>Maximum storage space [Bytes].</value>
        [JsonProperty("maximum_storage_space")]
        public long MaximumStorageSpace { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="AttachmentStorageInformation"/> is storage unlimited.
        /// </summary>
        /// <value><c>true</c> if is storage unlimited; otherwise, <c>false</c>.</value>
        [JsonProperty("is_storage_unlimited")]
        public bool IsStorageUnlimited { get; set; }

        /// <summary>
        /// Gets or sets the size of the used storage space [Bytes].
        /// </summary>
        /// <value>The size of the used storage space.</value>
        [JsonProperty("used_storage_space")]
        public long UsedStorageSpace { get; set; }

        /// <summary>
        /// Remaining storage (just small client side safety)
        /// </summary>
        /// <returns>The storage space.</returns>
        public long RemainingStorageSpace => MaximumStorageSpace - UsedStorageSpace <= 0
                                 ? 0
                                 : MaximumStorageSpace - UsedStorageSpace;

        /// <summary>
        /// Gets or sets the maximum size of the file.
        /// </summary>
        /// <value>Maximum file size [Bytes].</value>
            [JsonProperty("maximum_file_size")]
        public long MaximumFileSize { get; set; }
    }
}
