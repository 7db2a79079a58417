/*
 * Newtonsoft.Json data class whose five nullable string properties are written and read under the
 * short JSON keys given in the attributes.
 */
using Newtonsoft.Json;

namespace ModelBrowser
{
    public class HardwareIds
    {
        [JsonProperty("biosId")]
        public string? BiosId { get; set; }
        [JsonProperty("boardId")]
        public string? BoardId { get; set; }
        [JsonProperty("cpuId")]
        public string? CpuId { get; set; }
        [JsonProperty("diskId")]
        public string? DiskId { get; set; }
        [JsonProperty("vidId")]
        public string? VideoId { get; set; }
    }
}
