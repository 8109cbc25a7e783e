/*
 * Holds one appointment read from JSON through the Newtonsoft key names, with the client's contact
 * data nested as a ClientDto. Read-only properties turn the Confirmed and Reminded flags and the
 * confirmation media into short display labels. They return empty text when no label applies. They
 * have getters but no JsonIgnore, so Newtonsoft writes them out on serialization and skips them
 * when reading.
 */
using System;
using Newtonsoft.Json;

namespace PrideNix.DesktopApp.Core.Models
{
    public class AppointmentDto
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("dateTime")]
        public DateTime DateTime { get; set; }

        [JsonProperty("personId")]
        public string PersonId { get; set; }

        [JsonProperty("personName")]
        public string PersonName { get; set; }

        [JsonProperty("petId")]
        public string PetId { get; set; }

        [JsonProperty("petName")]
        public string PetName { get; set; }

        [JsonProperty("providerId")]
        public string ProviderId { get; set; }

        [JsonProperty("providerName")]
        public string ProviderName { get; set; }

        [JsonProperty("reason")]
        public string Reason { get; set; }

        [JsonProperty("confirmed")]
        public bool Confirmed { get; set; }

        [JsonProperty("reminded")]
        public bool Reminded { get; set; }

        [JsonProperty("column")]
        public string Column { get; set; }

        [JsonProperty("clientData")]
        public ClientDto ClientData { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("appointmentTime")]
        public string AppointmentTime { get; set; }

        /// <summary>
        /// Both confirmation members are nullable, so an absent or null JSON value leaves them null
        /// instead of a default date or enum member.
        /// </summary>
        [JsonProperty("confirmationDate")]
        public DateTime? ConfirmationDate { get; set; }

        [JsonProperty("confirmationMedia")]
        public ConfirmationMediaEnum? ConfirmationMedia { get; set; }

        public string TxtReminded => Reminded ? "Reminded" : "";
        public string TxtConfirmed => Confirmed ? "Confirmed" : "";

        /// <summary>
        /// PhoneCall and CellPhoneCall both map to "Phone". A null ConfirmationMedia, or any value
        /// not listed, falls through to the default and yields "".
        /// </summary>
        public string ConfirmationMediaText
        {
            get
            {
                switch (this.ConfirmationMedia)
                {
                    case ConfirmationMediaEnum.Email:
                        return "Email";
                    case ConfirmationMediaEnum.TextMessage:
                        return "Text";
                    case ConfirmationMediaEnum.Website:
                        return "Site";
                    case ConfirmationMediaEnum.PhoneCall:
                    case ConfirmationMediaEnum.CellPhoneCall:
                        return "Phone";
                    case ConfirmationMediaEnum.Other:
                        return "Other";
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Confirmed is checked first, so an appointment that is both confirmed and reminded
        /// reports "Confirmed". "Reminded" shows only when Confirmed is false.
        /// </summary>
        public string State
        {
            get
            {
                if (Confirmed)
                    return "Confirmed";

                if (Reminded)
                    return "Reminded";

                return "";
            }
        }
    }
}
