/*
 * Data classes for a review and its survey questions, filled from ReviewsApi responses, plus
 * read-only properties derived from them for display. Ratings are percentages: RatingStars maps
 * one to a star count, and RatingTextDisplay formats it with one decimal place. The publish status
 * drives the flag button text, the Ok flag and a status label.
 */
namespace PrideNix.DesktopApp.Plugins.Reviews.Models
{
    using System;
    using System.Collections.Generic;
    using PrideNix.DesktopApp.Plugins.Reviews.Properties;

    public class Review
    {
        public string Id { get; set; }
        public string Message { get; set; }
        public string PersonId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Title { get; set; }
        public double Rating { get; set; }
        /// <summary>
        /// These counts start at zero unless a value is assigned.
        /// </summary>
        public int nbQuestions { get; set; } = 0;
        public int nbReplies { get; set; } = 0;
        public int nbApplicables { get; set; } = 0;

        public bool Shareable { get; set; }
        public bool Appropriate { get; set; }
        public bool Changeable { get; set; }
        public PublishStatus PublishStatus { get; set; }
        public bool Publishable { get; set; }
        public DateTime ReceivedDate { get; set; }
        public DateTime CompletedDate { get; set; }
        public List<SurveyQuestion> Questions { get; set; }

        public int RatingStars
        {
            get
            {
                // Divides the percentage by 20 and rounds up: 0 gives 0, 0.1 gives 1, 50 gives 3
                // (2.5 rounded up) and 100 gives 5. Values above 100 give more than 5 stars.
                return (int)System.Math.Ceiling(this.Rating / 10 / 2);
            }
        }

        public string RatingTextDisplay
        {
            get
            {
                // For example, 90 gives "(90.0%)"; the decimal separator follows the current
                // culture.
                return "(" + this.Rating.ToString("0.0") + "%)";
            }
        }

        public string ActionText
        {
            get
            {
                // Only flagged gives "Unflag"; every other status gives "Flag".
                if (this.PublishStatus.Equals(PublishStatus.flagged))
                {
                    return "Unflag";
                } 
                else
                {
                    return "Flag";
                }
            }
        }


        public bool Ok
        {
            get
            {
                // True only for accepted or flagged; none, onHold and submitted give false.
                if (this.PublishStatus.Equals(PublishStatus.accepted) || this.PublishStatus.Equals(PublishStatus.flagged))
                {
                    return true;
                }
                return false;
            }
        }

        public string PublishStatusText
        {
            get
            {
                switch (this.PublishStatus)
                {
                    case PublishStatus.accepted:
                        return "Accepted";
                    case PublishStatus.flagged:
                        return "Flagged";
                    case PublishStatus.onHold:
                        return "On Hold";
                    case PublishStatus.submitted:
                        return "Submitted";
                    // Covers none and any value not listed above.
                    default:
                        return "None";
                }
            }
        }
    }

    public class SurveyQuestion
    {
        public string Question { get; set; }

        public double Rating { get; set; }

        public int RatingStars
        {
            get
            {
                // Same mapping as Review.RatingStars, so 90 gives 5 stars.
                return (int)System.Math.Ceiling(this.Rating / 10 / 2);
            }
        }

        public string RatingTextDisplay
        {
            get
            {
                return "(" + this.Rating.ToString("0.0") + "%)";
            }
        }
    }
}
