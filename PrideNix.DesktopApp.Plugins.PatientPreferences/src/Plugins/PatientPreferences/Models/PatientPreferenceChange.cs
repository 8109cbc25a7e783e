/*
 * Builds a preference change from a dynamic payload, reading only the keys the payload holds when
 * it is an IDictionary<string, dynamic> such as an ExpandoObject. Any other payload, or null,
 * leaves the names null and Changes empty. Each non-null entry of Changes is cast to ExpandoObject
 * and converted to IPatientPreferenceChangeData, and only non-null results are kept.
 */
using System.Collections.Generic;
using System.Dynamic;
using PrideNix.DesktopApp.Core.Utils;

namespace PrideNix.DesktopApp.Plugins.PatientPreferences.Models
{
    public class PatientPreferenceChange : IPatientPreferenceChange
    {
        public string PersonId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public List<IPatientPreferenceChangeData> Changes { get; set; }

        public PatientPreferenceChange(dynamic data = null)
        {
            // Set first so Changes is never null, even when nothing is read from the payload.
            Changes = new List<IPatientPreferenceChangeData>();
            if (data != null)
            {
                var iDictionary = data as IDictionary<string, dynamic>;
                if (iDictionary != null)
                {
                    // ContainsKey guards each member read, because reading a missing member from
                    // an ExpandoObject through dynamic throws.
                    if (iDictionary.ContainsKey("PersonId")) PersonId = data.PersonId;
                    if (iDictionary.ContainsKey("FirstName")) FirstName = data.FirstName;
                    if (iDictionary.ContainsKey("LastName")) LastName = data.LastName;
                    if (iDictionary.ContainsKey("Changes"))
                    {
                        foreach (var item in data.Changes)
                        {
                            if (item != null)
                            {
                                // The explicit cast throws if a non-null entry is not an
                                // ExpandoObject.
                                IPatientPreferenceChangeData newItem = ((ExpandoObject)item).CastToInterface<IPatientPreferenceChangeData>();
                                if (newItem != null)
                                {
                                    Changes.Add(newItem);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

}
