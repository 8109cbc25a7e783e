/*
 * Holds a client's contact record as read from JSON: id, title and name parts, postal address,
 * four phone numbers and an email. Every member is a settable string mapped by its JsonProperty
 * key, so a key missing from the payload leaves that property null. AppointmentDto and RecallsDto
 * nest this type as ClientData.
 */
using Newtonsoft.Json;

namespace PrideNix.DesktopApp.Core.Models
{
    public class ClientDto
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("addressLine2")]
        public string AddressLine2 { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("zipCode")]
        public string ZipCode { get; set; }

        [JsonProperty("homePhone")]
        public string HomePhone { get; set; }

        [JsonProperty("workPhone")]
        public string WorkPhone { get; set; }

        [JsonProperty("cellPhone")]
        public string CellPhone { get; set; }

        [JsonProperty("otherPhone")]
        public string OtherPhone { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }
    }
}
