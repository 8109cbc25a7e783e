/*
 * Adds English pluralization of a word by count and an in-place stable sort for observable
 * collections.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;
using System.Data.Entity.Design.PluralizationServices;
using System.Globalization;

namespace PrideNix.DesktopApp.Core.Utils {

    public static class ExtensionMethods {

        public static string Pluralize(this string value, int count) {
            // Counts of 1 and -1 keep the singular; 0 and every other count pluralize, using a new
            // en-US service on each call.
            if (Math.Abs(count) == 1) {
                return value;
            }

            return PluralizationService.CreateService(new CultureInfo("en-US")).Pluralize(value);
        }

        /// <summary>
        /// Sorts the collection in place (stable), moving items so bound views follow.
        /// </summary>
        public static void Sort<T>(this ObservableCollection<T> collection, Comparison<T> comparison) {
            var sorted = collection.OrderBy(item => item, Comparer<T>.Create(comparison)).ToList();
            // Each sorted item is moved into position i. For example, with [c,a,b], a moves from 1
            // to 0 giving [a,c,b], then b moves from 2 to 1, and c already sits at 2.
            for (int i = 0; i < sorted.Count; i++) {
                int current = collection.IndexOf(sorted[i]);
                if (current != i) {
                    collection.Move(current, i);
                }
            }
        }
    }
}
