/*
 * Five publish states, numbered 0 to 4 in declared order.
 */
namespace PrideNix.DesktopApp.Plugins.Reviews.Models
{
    public enum PublishStatus
    {
        submitted,
        flagged,
        accepted,
        onHold,
        none
    }
}
