/*
 * Holds the five hardware id strings, serialized to JSON under the camelCase names given in each
 * attribute.
 */
using Newtonsoft.Json;

namespace ModelBrowser.Components
{
  public class HardwareData
  {
    [JsonProperty("biosId")]
    public string BiosId { get; set; }

    [JsonProperty("boardId")]
    public string BoardId { get; set; }

    [JsonProperty("cpuId")]
    public string CpuId { get; set; }

    [JsonProperty("diskId")]
    public string DiskId { get; set; }

    [JsonProperty("vidId")]
    public string VidId { get; set; }
  }
}
