/*
 * Describes the client, pet, appointment and hospital record carried in a Meldania notification's
 * data. MeldaniaController reads PersonId to open the client window, and PetName, FirstName and
 * LastName to build the toast text.
 */
namespace PrideNix.DesktopApp.Plugins.Meldania.Models
{
    public interface IMeldaniaData
    {
        string PersonId { get; set; }       
        string DataBaseNumber { get; set; }
        string AppointmentId { get; set; }
        string PetName { get; set; }
        string Address2 { get; set; }
        string Phone { get; set; }
        string AttendingDvm { get; set; }
        /// <summary>
        /// Dates are held as strings, so their format depends on whoever fills the data.
        /// </summary>
        string ExamDate { get; set; }
        string StateOrProvinceCode { get; set; }
        string PostalCode { get; set; }
        string CountryCode { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        string Address { get; set; }
        string City { get; set; }
        string Email { get; set; }
        string BreedName { get; set; }
        string DateOfBirth { get; set; }
        string Gender { get; set; }
        string PetSpecies { get; set; }
        bool IsSpayedOrNeutered { get; set; }        
        string HospitalId { get; set; }        
        string InternalBreed { get; set; }
        string EtcNbHoursShift { get; set; }

    }
}
