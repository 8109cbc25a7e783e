/*
 * Holds one recall for a patient's pet: ids, patient and pet names, reason, the recall date, due
 * date and last date, and the client's contact data. Every member is settable and mapped by its
 * JSON key, and missing dates leave DateTime.MinValue.
 */
using Newtonsoft.Json;
using System;

namespace PrideNix.DesktopApp.Core.Models
{
    public class RecallsDto
    {
        [JsonProperty("patientId")]
        public string PatientId { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("date")]
        public DateTime Date { get; set; }

        [JsonProperty("reason")]
        public string Reason { get; set; }

        [JsonProperty("patientName")]
        public string PatientName { get; set; }

        [JsonProperty("dueDate")]
        public DateTime DueDate { get; set; }

        [JsonProperty("lastDate")]
        public DateTime LastDate { get; set; }

        [JsonProperty("petName")]
        public string PetName { get; set; }

        [JsonProperty("clientData")]
        public ClientDto ClientData { get; set; }
    }
}
