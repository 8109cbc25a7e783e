/*
 * Maps a connection JSON payload onto token, account, user, office, plugin and API URL override
 * objects, and answers whether a plugin is permitted.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace PrideNix.DesktopApp.Core.Models
{
    public class ConnectionData
    {
        [JsonProperty("token")] public Token Token { get; set; }

        [JsonProperty("account")] public Account Account { get; set; }

        [JsonProperty("user")] public User User { get; set; }

        [JsonProperty("allowedPlugins")] public List<string> AllowedPlugins { get; set; }

        [JsonProperty("pluginDetails")] public List<PluginInfo> PluginDetails { get; set; }

        [JsonProperty("overrideApiUrlList")] public List<OverrideApiUrl> OverrideApiUrlList { get; set; }

        /// <summary>
        /// True when the name appears in AllowedPlugins or as the Name of any PluginDetails entry.
        /// A null list counts as no match. Matching is exact and case-sensitive, so "Chat" does not
        /// match "chat".
        /// </summary>
        public bool IsPluginAllowed(string pluginName) => (AllowedPlugins?.Contains(pluginName) ?? false) ||
                                                          (PluginDetails?.Select(p => p.Name).Contains(pluginName) ??
                                                           false);


        [JsonProperty("offices")] public List<Office> Offices { get; set; }
    }

    public class OverrideApiUrl
    {
        [JsonProperty("apiName")] public string ApiName { get; set; }

        [JsonProperty("apiUrl")] public string ApiUrl { get; set; }
    }

    public class PluginInfo
    {
        [JsonProperty("name")] public string Name { get; set; }

        [JsonProperty("type")] public string Type { get; set; }

        [JsonProperty("url")] public string Url { get; set; }
    }
}
