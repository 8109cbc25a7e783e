using System;
using System.Data.Entity.Design.PluralizationServices;
using System.Globalization;

namespace PrideNix.DesktopApp.Core.Utils {

    public static class ExtensionMethods {

        public static string Pluralize(this string value, int count) {
            // Only 1 and -1 keep the singular; zero is pluralized too.
            if (Math.Abs(count) == 1) {
                return value;
            }

            return PluralizationService.CreateService(new CultureInfo("en-US")).Pluralize(value);
        }
    }
}
