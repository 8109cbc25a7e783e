/*
 * Chat availability modes, stored as the explicit values 10, 20 and 30.
 */
namespace PrideNix.DesktopApp.Core.Models
{
    public enum ChatAvailabilityType
    {
        Always = 10,        
        Never = 20,
        OnSchedule = 30
    }
}
