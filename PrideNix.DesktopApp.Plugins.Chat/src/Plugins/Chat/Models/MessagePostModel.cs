using Newtonsoft.Json;

namespace PrideNix.DesktopApp.Plugins.Chat.Models
{
    /// <summary>
    /// A message to send to a person at one of their addresses.
    /// </summary>
    public class MessagePostModel
    {
        [JsonProperty("personId")]
        public string PersonId { get; set; }

        [JsonProperty("recipientAddress")]
        public string RecipientAddress { get; set; }

        [JsonProperty("textContent")]
        public string TextContent { get; set; }

        [JsonProperty("locationId")]
        public string LocationId { get; set; }
    }

    public class MessageSmsPostModel : MessagePostModel
    {
    }

    /// <summary>
    /// Media is the local path of the image sent with the text.
    /// </summary>
    public class MessageMmsPostModel : MessagePostModel
    {
        public string Media { get; set; }
    }
}
