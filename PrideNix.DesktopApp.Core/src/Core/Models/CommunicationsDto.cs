/*
 * Holds one communication entry about a patient. It has category values from ClientEnumerators for
 * support, patient and office events, and for status. It also carries ids linking it to a reply, a
 * note, a campaign, a plan and an object, along with read and creation times and note content.
 * Each member maps to the JSON key given in its attribute, and some of those keys start with an
 * uppercase letter.
 */
using System;
using Newtonsoft.Json;

namespace PrideNix.DesktopApp.Core.Models
{
    public class CommunicationsDto
    {
        [JsonProperty("support")]
        public ClientEnumerators.Support Support { get; set; }

        [JsonProperty("patientEvent")]
        public ClientEnumerators.PatientEvent PatientEvent { get; set; }

        [JsonProperty("officeEvent")]
        public ClientEnumerators.OfficeEvent OfficeEvent { get; set; }

        [JsonProperty("patientId")]
        public string PatientId { get; set; }

        [JsonProperty("ToFrom")]
        public string ToFrom { get; set; }

        /// <summary>
        /// ReplyToCommId, NoteId and PlanId are plain ints, so a missing key leaves them at 0.
        /// </summary>
        [JsonProperty("replyToCommId")]
        public int ReplyToCommId { get; set; }

        [JsonProperty("noteId")]
        public int NoteId { get; set; }

        [JsonProperty("objectID")]
        public string ObjectId { get; set; }

        [JsonProperty("status")]
        public ClientEnumerators.Status Status { get; set; }

        [JsonProperty("campaignId")]
        public string CampaignId { get; set; }

        [JsonProperty("apptStamp")]
        public string ApptStamp { get; set; }

        /// <summary>
        /// ReadDate and CreationDate are not nullable, so a missing key leaves DateTime.MinValue.
        /// </summary>
        [JsonProperty("readDate")]
        public DateTime ReadDate { get; set; }

        [JsonProperty("CreationDate")]
        public DateTime CreationDate { get; set; }

        [JsonProperty("planId")]
        public int PlanId { get; set; }

        [JsonProperty("StatusOk")]
        public bool StatusOk { get; set; }

        [JsonProperty("noteContent")]
        public string NoteContent { get; set; }

        [JsonProperty("isAReminder")]
        public bool IsAReminder { get; set; }

        [JsonProperty("ID")]
        public string Id { get; set; }
    }
}
