/*
 * Holds a pet record read from JSON: name, species, breed, color, gender, a status from
 * ClientEnumerators, weight, photo data and birth date. Age turns the birth date into display
 * text, and PatientDto.TopPets orders pets by BirthDate.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using PrideNix.DesktopApp.Core.Utils;

namespace PrideNix.DesktopApp.Core.Models
{
    public class PetsDto
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("species")]
        public string Species { get; set; }

        [JsonProperty("genre")]
        public string Genre { get; set; }

        [JsonProperty("breed")]
        public string Breed { get; set; }

        [JsonProperty("color")]
        public string Color { get; set; }

        [JsonProperty("gender")]
        public string Gender { get; set; }

        [JsonProperty("status")]
        public ClientEnumerators.PetStatus Status { get; set; }

        [JsonProperty("weight")]
        public string Weight { get; set; }

        [JsonProperty("photoUrl")]
        public string PhotoUrl { get; set; }

        [JsonProperty("hasPhoto")]
        public bool HasPhoto { get; set; }

        [JsonProperty("birthDate")]
        public DateTime BirthDate { get; set; }

        [JsonProperty("owner")]
        public string Owner { get; set; }

        /// <summary>
        /// Uses 365-day years and 30-day months measured from the current time. For 400 days, that
        /// gives 1 year with 35 days left over, which is 1 month, so the text reads "1 &lt;year&gt;
        /// and 1 &lt;month&gt;", each word passed through Pluralize. Under one year, only the month
        /// count is shown, even when it is 0.
        /// </summary>
        public string Age
        {
            get
            {
                var age = (DateTime.Now.Subtract(this.BirthDate).Days / 365);
                var months = (DateTime.Now.Subtract(this.BirthDate).Days % 365) / 30;

                var strMonths = "month".Pluralize(months);
                var strYears = "year".Pluralize(age);

                if (age > 0)
                {
                    if (months > 0)
                    {
                        return $"{age} {strYears} and {months} {strMonths}";
                    }

                    return $"{age} {strYears}";
                }

                return $"{months} {strMonths}";
            }
        }
    }
}
