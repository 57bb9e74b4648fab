/*
 * Describes a firmware image exchanged as JSON; boardModel, cid and bin map to differently named
 * properties, while the rest use their own names.
 */
using Newtonsoft.Json;

namespace SolvoRo.Models
{
    /// <summary>
    /// Model class for firmware file.
    /// </summary>
    public class Firmware
    {
        [JsonProperty("boardModel")]
        public int BoardID { get; set; }
        public int Revision { get; set; }
        public bool IsBeta { get; set; }
        public string FileName { get; set; }

        [JsonProperty("cid")]
        public int? DealerId { get; set; }

        [JsonProperty("bin")]
        public string FileContent { get; set; } // base64 string...
        public string ReleaseNotes { get; set; }
    }
}
