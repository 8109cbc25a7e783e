/*
 * Holds two JSON shapes: a template's id and title, and a message built from a template with its
 * content, message and code fields.
 */
using Newtonsoft.Json;

namespace PrideNix.DesktopApp.Core.Models
{
    public class MessageTemplate
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }
        
    }

    public class MessageFromTemplate
    {
        [JsonProperty("content")]
        public string Content { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }
    }
}
