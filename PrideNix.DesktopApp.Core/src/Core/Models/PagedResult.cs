/*
 * Holds one page of T records with the total record and page counts and the current page number
 * and size.
 */
using System.Collections.Generic;

namespace PrideNix.DesktopApp.Core.Models
{
    public class PagedResult<T>
    {
        public int RecordsCount { get; set; }

        public int TotalPages { get; set; }

        public int CurrentPageNumber { get; set; }

        public int CurrentPageSize { get; set; }

        public IEnumerable<T> Records { get; set; }
    }
}
