/*
 * Holds a patient record from JSON. It covers contact details, SMS and email consent fields,
 * portal and QR links, and labels the server has already formatted. It also nests lists of
 * appointments, pets, reminders, recalls, communications and phones able to call or text. Computed
 * properties feed a WPF view. ChatAvailable, StrContactsOnFile and Foreground each count how many
 * of the work, cell and home phones are non-blank, and they apply the same rule. TopPets and
 * TopReminders return at most five items from their lists, and return null when the list is null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System;
using PrideNix.DesktopApp.Core.Utils;
using System.Linq;
using System.Windows.Media;

namespace PrideNix.DesktopApp.Core.Models
{
    public class PatientDto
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

        [JsonProperty("smsMobilePhone")]
        public string SmsMobilePhone { get; set; }

        [JsonProperty("smsMobilePhonePrivacyPolicy")]
        public string SmsMobilePhonePrivacyPolicy { get; set; }

        [JsonProperty("smsLegalOptInRequired")]
        public bool SmsLegalOptInRequired { get; set; }

        [JsonProperty("smsLegalOptInUrl")]
        public string SmsLegalOptInUrl { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("emailPrivacyPolicy")]
        public string EmailPrivacyPolicy { get; set; }

        [JsonProperty("qrCodeMobileUrl")]
        public string QrCodeMobileUrl { get; set; }

        [JsonProperty("olsPortalDirectUrl")]
        public string OlsPortalDirectUrl { get; set; }

        [JsonProperty("NextReminderLabel")]
        public string NextReminderLabel { get; set; }

        [JsonProperty("NextAppointmentLabel")]
        public string NextAppointmentLabel { get; set; }

        [JsonProperty("FullNameForDisplay")]
        public string FullNameForDisplay { get; set; }

        /// <summary>
        /// Excluded from JSON in both directions, so it is held only in memory and starts at 0.
        /// </summary>
        [JsonIgnore]
        public int CurrentAppointment { get; set; }

        /// <summary>
        /// Only the work, cell and home phones are counted; OtherPhone and SmsMobilePhone are
        /// ignored. A value that is only whitespace counts as blank, because it is trimmed before
        /// the comparison.
        /// </summary>
        public bool ChatAvailable
        {
            get
            {
                var count = 0;
                if (this.WorkPhone != null && this.WorkPhone.Trim() != string.Empty) { count++; }
                if (this.CellPhone != null && this.CellPhone.Trim() != string.Empty) { count++; }
                if (this.HomePhone != null && this.HomePhone.Trim() != string.Empty) { count++; }

                return count > 0;
            }
        }

        /// <summary>
        /// The count runs from 0 to 3 and is put in front of the word "contact" passed through
        /// Pluralize with that count. For example, a cell phone of "123", a home phone of "  " and
        /// a null work phone give a count of 1.
        /// </summary>
        public string StrContactsOnFile
        {
            get
            {
                var count = 0;
                if (this.WorkPhone != null && this.WorkPhone.Trim() != string.Empty) { count++; }
                if (this.CellPhone != null && this.CellPhone.Trim() != string.Empty) { count++; }
                if (this.HomePhone != null && this.HomePhone.Trim() != string.Empty) { count++; }
                return $"{count} {"contact".Pluralize(count)} on file";
            }
        }

        /// <summary>
        /// Returns black when at least one counted phone is present, otherwise gray, which matches
        /// ChatAvailable.
        /// </summary>
        public Brush Foreground
        {
            get
            {
                var count = 0;
                if (this.WorkPhone != null && this.WorkPhone.Trim() != string.Empty) { count++; }
                if (this.CellPhone != null && this.CellPhone.Trim() != string.Empty) { count++; }
                if (this.HomePhone != null && this.HomePhone.Trim() != string.Empty) { count++; }

                return count > 0 ? Brushes.Black : Brushes.Gray;
            }
        }

        [JsonProperty("appointments")]
        public List<AppointmentDto> Appointments { get; set; }

        [JsonProperty("nextAppointment")]
        public AppointmentDto NextAppointment { get; set; }

        [JsonProperty("pets")]
        public List<PetsDto> Pets { get; set; }

        [JsonProperty("reminders")]
        public List<PetRemindersDto> Reminders { get; set; }

        [JsonProperty("recalls")]
        public List<RecallsDto> Recalls { get; set; }

        [JsonProperty("communications")]
        public List<CommunicationsDto> Communications { get; set; }

        [JsonProperty("listOfCapablePhones")]
        public List<PhoneInfoDto> CapablePhones { get; set; }

        /// <summary>
        /// Sorts by BirthDate with the latest first, so the youngest pets lead, and keeps up to
        /// five.
        /// </summary>
        public List<PetsDto> TopPets =>
            this.Pets?.OrderByDescending(p => p.BirthDate).Take(5).ToList();

        /// <summary>
        /// Keeps reminders due later than two days before now, so slightly overdue ones still show.
        /// They are sorted soonest first, and up to five are kept. For example, at 09:00 on day 10
        /// the cutoff is 09:00 on day 8, so a reminder due at noon on day 8 is kept and one due on
        /// day 7 is dropped. A missing dueDate leaves DateTime.MinValue, which is always filtered
        /// out.
        /// </summary>
        public List<PetRemindersDto> TopReminders =>
            this.Reminders?.Where(r => r.DueDate > DateTime.Now.AddDays(-2)).OrderBy(r => r.DueDate).Take(5).ToList();
    }
}
