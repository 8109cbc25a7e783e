using Newtonsoft.Json;

namespace PrideNix.DesktopApp.Core.Models
{
    /// <summary>
    /// Represents an individual server associated with an API (passwordless, api key).
    /// </summary>
    public class ApiDiscoveryServer
    {
        /// <summary>
        /// The unique identifier for a server withing it's datacenter.
        /// </summary>
        [JsonProperty("key")]
        public string Key { get; set; }

        /// <summary>
        /// HTTP(S) address for the server
        /// </summary>
        [JsonProperty("baseUrl")]
        public string BaseUrl { get; set; }

    }
}
