/*
 * Data model for one appointment; each JsonProperty attribute maps a camel-case JSON field to its
 * property when Newtonsoft.Json deserializes the payload. All fields are strings except Date, so
 * values such as duration arrive as text. CommunicationId is the key the controller uses to fetch
 * a single appointment.
 */
using PrideNix.DesktopApp.Core.Models;
using Newtonsoft.Json;
using System;

namespace PrideNix.DesktopApp.Plugins.AppointmentConfirmations.Models
{
    public class Appointment : IAppointment
    {
        [JsonProperty("personId")]
        public string PersonId { get; set; }
        [JsonProperty("date")]
        public DateTime Date { get; set; }
        [JsonProperty("firstName")]
        public string FirstName { get; set; }
        [JsonProperty("lastName")]
        public string LastName { get; set; }
        [JsonProperty("petName")]
        public string PetName { get; set; }
        [JsonProperty("providerName")]
        public string ProviderName { get; set; }
        [JsonProperty("column")]
        public string Column { get; set; }
        [JsonProperty("city")]
        public string City { get; set; }
        [JsonProperty("appointmentId")]
        public string AppointmentId { get; set; }
        [JsonProperty("communicationId")]
        public string CommunicationId { get; set; }
        [JsonProperty("reason")]
        public string Reason { get; set; }
        [JsonProperty("duration")]
        public string Duration { get; set; }
       
    }
}
