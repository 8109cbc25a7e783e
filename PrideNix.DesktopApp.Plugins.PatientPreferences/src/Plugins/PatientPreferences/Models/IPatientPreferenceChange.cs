/*
 * Contracts for a patient preference change: who made the change (PersonId and names) and a list
 * of entries, each pairing a property name with its original and new value.
 */
using System.Collections.Generic;

namespace PrideNix.DesktopApp.Plugins.PatientPreferences.Models
{
    public interface IPatientPreferenceChange
    {
        string PersonId { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        List<IPatientPreferenceChangeData> Changes { get; set; }
    }

    public interface IPatientPreferenceChangeData
    {
        string Property { get; set; }
        string OriginalValue { get; set; }
        string NewValue { get; set; }
    }
}
