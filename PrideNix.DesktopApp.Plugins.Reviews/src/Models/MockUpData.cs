/*
 * Builds an in-memory list holding one sample review with two survey questions. A new list is
 * created on each call, and ReceivedDate takes the current time at that moment.
 */
namespace PrideNix.DesktopApp.Plugins.Reviews.Models
{
    using System.Collections.Generic;

    public class MockUpData
    {
        /// <summary>
        /// With the constructor private, only the static GetReviews can be used.
        /// </summary>
        private MockUpData() { }

        public static List<Review> GetReviews()
        {
            return new List<Review>
            {
                new Review()
                {
                    // Through Review.RatingStars, the rating 50.25 gives 3 stars (50.25 / 20 =
                    // 2.51, rounded up). The question ratings 90.0 and 10.5 give 5 and 1.
                    Id = "0",
                    FirstName = "John",
                    LastName = "Smith",
                    Title = "Dr",
                    Rating = 50.25,
                    Message = "I Like it a lot, Thank you",
                    ReceivedDate = System.DateTime.Now,
                    Changeable = true,
                    PersonId = "123",
                    Questions = new List<SurveyQuestion>() {new SurveyQuestion { Question = "Did you like it?", Rating = 90.0}, new SurveyQuestion {Question = "Did your dog like it?", Rating = 10.5 } }
                }
            };
        }
    }
}
