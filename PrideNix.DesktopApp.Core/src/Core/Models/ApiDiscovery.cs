using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;

namespace PrideNix.DesktopApp.Core.Models
{
    public class ApiDiscovery
    {
        /// <summary>
        /// Represents the outcome of the api query/request
        /// </summary>
        [JsonProperty("success")]
        public Boolean Success { get; set; }

        /// <summary>
        /// Available servers list
        /// </summary>
        [JsonProperty("servers")]
        public List<ApiDiscoveryServer> Servers { get; set; }

        /// <summary>
        /// Free form metadata from the response kept as dynamic members.
        /// </summary>
        [JsonProperty("_metadata")]
        public ExpandoObject _metadata { get; set; }

        /// <summary>
        /// Has no JSON name attribute, so it binds only if the payload uses "ApiUser", matched
        /// case-insensitively.
        /// </summary>
        public string ApiUser { get; set; }

    }
}
