using Newtonsoft.Json;

namespace PrideNix.DesktopApp.Plugins.Chat.Models
{
    /// <summary>
    /// Pairs a machine-readable reason code with its display label.
    /// </summary>
    public class ReadOnlyReason
    {
        [JsonProperty("reason")]
        public string Reason { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }
    }
}
