/*
 * Carries the number of pending requests and a nested object with request counts per period, all
 * kept as strings from the JSON.
 */
using Newtonsoft.Json;

namespace PrideNix.DesktopApp.Core.Models.Statistics
{
    public class OlsStatistics
    {
        [JsonProperty("numberOfRequestsPerPeriod")]
        public OlsStatisticsPeriod numberOfRequestsPerPeriod { get; set; }

        [JsonProperty("totalPendingRequests")]
        public string totalPendingRequests { get; set; }
    }

    public class OlsStatisticsPeriod
    {
        /// <summary>
        /// C# names cannot start with a digit, so the keys "7d" and "1d" map to underscore-prefixed
        /// properties.
        /// </summary>
        [JsonProperty("7d")]
        public string _7d { get; set; }

        [JsonProperty("1d")]
        public string _1d { get; set; }
    }
}
