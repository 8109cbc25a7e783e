/*
 * Key lookups on a string-keyed dictionary, such as an ExpandoObject viewed as IDictionary.
 */
using System.Collections.Generic;

namespace PrideNix.DesktopApp.Core.Utils {

    public static class ExpandoObjectUtils {

        public static bool HasProperty(this IDictionary<string, object> dict, string propertyName) {
            return dict.ContainsKey(propertyName);
        }

        public static T TryGetValue<T>(this IDictionary<string, object> dict, string propertyName) {
            if (dict.ContainsKey(propertyName)) {
                var val = dict[propertyName];
                if (val is T) {
                    return (T)val;
                }
                else {
                    // Values not already of type T go through Convert.ChangeType, which throws
                    // when no conversion exists; a missing key returns default(T), for example 0
                    // for int.
                    return (T)System.Convert.ChangeType(val, typeof(T));
                }
            }
            return default(T);
        }
    }
}
