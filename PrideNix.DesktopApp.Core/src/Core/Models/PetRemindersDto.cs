/*
 * Holds one reminder for a pet: its date, reason, due date and last date. The DateTime members are
 * not nullable, so missing keys leave DateTime.MinValue. PatientDto.TopReminders filters and
 * orders these records by DueDate.
 */
using System;
using Newtonsoft.Json;

namespace PrideNix.DesktopApp.Core.Models
{
    public class PetRemindersDto
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("date")]
        public DateTime Date { get; set; }

        [JsonProperty("petId")]
        public string PetId { get; set; }

        [JsonProperty("petName")]
        public string PetName { get; set; }

        [JsonProperty("reason")]
        public string Reason { get; set; }

        [JsonProperty("dueDate")]
        public DateTime DueDate { get; set; }

        [JsonProperty("lastDate")]
        public DateTime LastDate { get; set; }
    }
}
