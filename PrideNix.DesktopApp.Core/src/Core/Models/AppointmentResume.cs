/*
 * Holds a short appointment summary read from JSON and prepares it for display in a list. The list
 * text is the client name, and the text colour depends on whether phones are available. An
 * explicit cast copies the summary into an Appointment for code that needs that type.
 */
using Newtonsoft.Json;
using System;
using System.Windows.Media;

namespace PrideNix.DesktopApp.Core.Models
{
    public class AppointmentResume
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("dateTime")]
        public DateTime DateTime { get; set; }

        [JsonProperty("client")]
        public string Client { get; set; }

        [JsonProperty("clientId")]
        public string ClientId { get; set; }

        [JsonProperty("pet")]
        public string Pet { get; set; }

        [JsonProperty("phonesAvailable")]
        public Boolean PhonesAvailable { get; set; }

        public string Display => Client;

        /// <summary>
        /// Black when PhonesAvailable is true and Gray when it is false, using the predefined WPF
        /// brushes.
        /// </summary>
        public Brush Foreground
        {
            get
            {
                if (PhonesAvailable)
                    return Brushes.Black;
                else
                    return Brushes.Gray;
            }
        }

        /// <summary>
        /// The appointment id goes into Id and the client id into PersonId; the pet name and time
        /// are copied as they are.
        /// </summary>
        public static explicit operator Appointment(AppointmentResume resume)
        {
            return new Appointment()
            {
                PersonName = resume.Client,
                PetName = resume.Pet,
                Id = resume.Id,
                PersonId = resume.ClientId,
                DateTime = resume.DateTime
            };
        }
    }
}
