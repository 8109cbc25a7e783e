using System;
using Newtonsoft.Json;


namespace PrideNix.DesktopApp.Plugins.Chat.Models
{
    public class CommunicationInfoModel
    {
        [JsonProperty("content")]
        public string Content { get; set; }

        [JsonProperty("id")]
        public string Id{ get; set; }

        [JsonProperty("OfficeEvent")]
        public string OfficeEvent { get; set; }

        [JsonProperty("PatientEvent")]
        public string PatientEvent { get; set; }

        /// <summary>
        /// Non-nullable, so a message the service sends without a read time deserializes as
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty("read")]
        public DateTime Read { get; set; }

        [JsonProperty("sent")]
        public DateTime Sent { get; set; }

        [JsonProperty("toPractice")]
        public bool ToPractice { get; set; }

        [JsonProperty("channel")]
        public string Channel { get; set; }

        [JsonProperty("recipientAddress")]
        public string RecipientAddress { get; set; }

        [JsonProperty("personId")]
        public string PersonId { get; set; }

        [JsonProperty("fullName")]
        public string FullName { get; set; }

        /// <summary>
        /// Kept alongside Read because Read cannot be null; the flag says whether Read holds a real
        /// time.
        /// </summary>
        [JsonProperty("isRead")]
        public bool IsRead { get; set; }
    }
}
