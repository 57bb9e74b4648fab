using Newtonsoft.Json;

namespace SolvoRo.Models
{
    /// <summary>
    /// Model class for a wifi network.
    /// The RSSI property indicates signal strenght. This property is used to define which image
    /// to show near network's SSID.
    /// </summary>
    public class AccessPoint
    {
        [JsonProperty("ssid")]
        public string SSID { get; set; }

        [JsonProperty("auth")]
        public string Authentication { get; set; }

        [JsonProperty("rssi")]
        public int RSSI { get; set; }

        /// <summary>
        /// Not serialized; it is computed from RSSI on every read.
        /// </summary>
        [JsonIgnore]
        public string IconText
        {
            get
            {
                // Bands: below -80 gives wifi_1, -80 to -71 wifi_2, -70 to -56 wifi_3, -55 and
                // above wifi_4. For example, -70 gives wifi_3 and -55 gives wifi_4.
                if (RSSI < -80)
                {
                    return "wifi_1";
                }
                else if (RSSI >= -80 && RSSI < -70)
                {
                    return "wifi_2";
                }
                else if (RSSI >= -70 && RSSI < -55)
                {
                    return "wifi_3";
                }
                else
                {
                    return "wifi_4";
                }
            }
        }
    }
}
