/*
 * Carries confirmation counts for future appointments and for today, both kept as strings from the
 * JSON.
 */
using Newtonsoft.Json;

namespace PrideNix.DesktopApp.Core.Models.Statistics
{
    public class ConfirmationStatistics
    {
        [JsonProperty("totalFuture")]
        public string totalFuture { get; set; }

        [JsonProperty("totalToday")]
        public string totalToday { get; set; }
    }
}
