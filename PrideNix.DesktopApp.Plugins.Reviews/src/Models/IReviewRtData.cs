/*
 * Declares the settable fields of one review: id, message, reviewer id and names, date and a
 * numeric rating.
 */
using System;

namespace PrideNix.DesktopApp.Plugins.Reviews.Models
{
    public interface IReviewRtData
    {
        string ReviewId { get; set; }
        string Message { get; set; }
        string PersonId { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
   
        DateTime Date { get; set; }

        double Rating { get; set; }
    }
}
