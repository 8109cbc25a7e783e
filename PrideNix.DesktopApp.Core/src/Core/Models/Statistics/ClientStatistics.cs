/*
 * Holds one string value; with no JsonProperty, Newtonsoft matches the key by the property name.
 */
using Newtonsoft.Json;

namespace PrideNix.DesktopApp.Core.Models.Statistics
{
    public class ClientStatistics
    {
        public string value { get; set; }
    }
}
