/*
 * Describes one phone number a patient can be reached on. It carries flags for calls, texting and
 * opt-out, and labels the server supplies.
 */
using Newtonsoft.Json;

namespace PrideNix.DesktopApp.Core.Models
{
    public class PhoneInfoDto
    {
        [JsonProperty("recipientAddress")]
        public string RecipientAddress { get; set; }
        [JsonProperty("recipientLabel")]
        public string RecipientLabel { get; set; }
        [JsonProperty("recipientAddressRaw")]
        public string RecipientAddressRaw { get; set; }
        [JsonProperty("canPlaceCalls")]
        public bool CanPlaceCalls { get; set; }
        [JsonProperty("canSendText")]
        public bool CanSendText { get; set; }
        [JsonProperty("isOptOut")]
        public bool IsOptOut { get; set; }
        [JsonProperty("canPlaceCallsLabel")]
        public string CanPlaceCallsLabel { get; set; }
        [JsonProperty("canSendTextLabel")]
        public string CanSendTextLabel { get; set; }

        /// <summary>
        /// Combines number and label, for example "123 (Home)". Because of JsonIgnore it is neither
        /// read from nor written to JSON, and a null part shows as empty text.
        /// </summary>
        [JsonIgnore]
        public string PhoneNumberLabel => $"{this.RecipientAddress} ({this.RecipientLabel})";
    }
}
