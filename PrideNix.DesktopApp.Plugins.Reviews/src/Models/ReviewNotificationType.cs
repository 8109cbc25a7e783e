/*
 * Holds the notification type string that marks review notifications.
 */
namespace PrideNix.DesktopApp.Plugins.Reviews.Models
{
    public class ReviewNotificationType
    {
        public const string Review = "NewReview";


        protected ReviewNotificationType()
        { }
    }
}
