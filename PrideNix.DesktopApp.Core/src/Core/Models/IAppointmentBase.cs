/*
 * Fields shared by appointment records: date, first and last name, pet name, provider, column and
 * person id.
 */
using System;

namespace PrideNix.DesktopApp.Core.Models
{
    public interface IAppointmentBase
    {
        DateTime Date { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        string PetName { get; set; }
        string ProviderName { get; set; }
        string Column { get; set; }
        string PersonId { get; set; }

    }
}
