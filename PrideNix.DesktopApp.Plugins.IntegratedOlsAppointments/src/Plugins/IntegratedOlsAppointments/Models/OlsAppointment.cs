/*
 * Maps the JSON of one online appointment request onto an IAppointment using Newtonsoft.Json
 * property names. Two of its properties share one stored value, and one property filters the dates
 * it accepts.
 */
using System;
using PrideNix.DesktopApp.Core.Models;
using Newtonsoft.Json;

namespace PrideNix.DesktopApp.Plugins.IntegratedOlsAppointments.Models
{
    public class OlsAppointment: IAppointment
    {
        [JsonProperty("personId")]
        public string PersonId {
            get;
            set;
        }
        [JsonProperty("creationDate")]
        public DateTime CreationDate { get; set; }
        [JsonProperty("dateTime")]
        public DateTime DateTime { get; set; }

        [JsonProperty("id")]
        public string AppointmentId {
            get;
            set;
        }
        /// <summary>
        /// Has no storage of its own: both the "id" and the "appointmentId" keys read and write
        /// AppointmentId. When both keys are in the input, the one read later wins. On output, both
        /// keys carry the same value.
        /// </summary>
        [JsonProperty("appointmentId")]
        public string AppointmentId2
        {
            get => AppointmentId;
            set => AppointmentId = value;
        }

        [JsonProperty("appointmentRequestId")]
        public string AppointmentRequestId { get; set; }

        [JsonProperty("duration")]
        public string Duration { get; set; }

        [JsonProperty("date")]
        public DateTime Date { get; set; }
        [JsonProperty("dateFormatted")]
        public string DateFormatted { get; set; }
        [JsonProperty("firstName")]
        public string FirstName { get; set; }
        [JsonProperty("lastName")]
        public string LastName { get; set; }
        [JsonProperty("petName")]
        public string PetName { get; set; }
        [JsonProperty("column")]
        public string Column { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }


        [JsonProperty("communicationId")]
        public string CommunicationId { get; set; }


        [JsonProperty("reason")]
        public string Reason { get; set; }

        [JsonProperty("providerName")]
        public string ProviderName { get; set; }

        [JsonProperty("clientData")]
        public ClientDto ClientData { get; set; }

        [JsonProperty("replyHost")]
        public string ReplyHost { get; set; }

        [JsonProperty("replyAction")]
        public string ReplyAction { get; set; }

        



        /// <summary>
        /// Backing field for ReplyDate, which lets the setter replace some incoming values before
        /// storing them.
        /// </summary>
        private DateTime? _replyDate;
        [JsonProperty("replyDate")]
        public DateTime? ReplyDate
        {
            get { return _replyDate;  }
            set {
                // Any year before 1970 is stored as null, so a value such as DateTime.MinValue
                // (year 1) reads back as no reply date. Null and dates from 1970 on are stored
                // unchanged.
                if(value.HasValue && value.Value.Year < 1970)
                {
                    _replyDate = null;
                }
                else
                {
                    _replyDate = value;
                }
                    
               
            }
        }



    }
}
