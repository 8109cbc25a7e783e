using System.Collections.Generic;
using Newtonsoft.Json;

namespace PrideNix.DesktopApp.Plugins.Chat.Models
{
    /// <summary>
    /// Unread messages of one person, as a total or as one entry per recipient address.
    /// </summary>
    public class UnreadMessageCountModel
    {
        [JsonProperty("personId")]
        public string PersonId { get; set; }

        [JsonProperty("unreadMessagesCount")]
        public string UnreadMessagesCount { get; set; }

        [JsonProperty("unreadMessageCounts")]
        public List<UnreadMessageCountModel> UnreadMessageCounts { get; set; }
    }
}
