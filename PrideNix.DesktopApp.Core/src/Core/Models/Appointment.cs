/*
 * Holds one appointment exchanged as JSON, with each property bound to a key by JsonProperty, and
 * carries the person, pet and provider names and contact fields beside their ids.
 */
using Newtonsoft.Json;
using System;

namespace PrideNix.DesktopApp.Core.Models
{
    public class Appointment
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("dateTime")]
        public DateTime DateTime { get; set; }

        [JsonProperty("personId")]
        public string PersonId { get; set; }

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

        [JsonProperty("personName")]
        public string PersonName { get; set; }

        [JsonProperty("personAddress")]
        public string PersonAddress { get; set; }

        [JsonProperty("personCellPhone")]
        public string PersonCellPhone { get; set; }

        [JsonProperty("personWorkPhone")]
        public string PersonWorkPhone { get; set; }

        /// <summary>
        /// Bound to the JSON key "description" rather than a key matching the property name, so a
        /// payload must send the display name under "description".
        /// </summary>
        [JsonProperty("description")]
        public string PersonFullNameForDisplay { get; set; }

        [JsonProperty("personOtherPhone")]
        public string PersonOtherPhone { get; set; }

        [JsonProperty("durationInMinutes")]
        public int DurationInMinutes { get; set; }

        [JsonProperty("dateForDisplay")]
        public string DateForDisplay { get; set; }

        /// <summary>
        /// Computed from PersonName and PetName and has no JsonProperty; for example PersonName
        /// "Smith" and PetName "Rex" give "Smith (Pet: Rex)", and a null part leaves an empty gap.
        /// </summary>
        public string Display => $"{PersonName} (Pet: {PetName})";
    }
}
