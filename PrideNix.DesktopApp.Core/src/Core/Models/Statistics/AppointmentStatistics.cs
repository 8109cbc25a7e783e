/*
 * Carries today's appointment total and the count remaining, both kept as strings exactly as the
 * JSON gives them.
 */
using Newtonsoft.Json;

namespace PrideNix.DesktopApp.Core.Models.Statistics
{
    public class AppointmentStatistics
    {
        [JsonProperty("totalToday")]
        public string totalToday { get; set; }

        [JsonProperty("remaining")]
        public string remaining { get; set; }
    }
}
