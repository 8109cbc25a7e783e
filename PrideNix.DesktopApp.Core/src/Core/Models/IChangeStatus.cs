/*
 * Status change record holding a Status and a ToFrom string.
 */
namespace PrideNix.DesktopApp.Core.Models
{
    public interface IChangeStatus
    {
        string Status { get; set; }
        string ToFrom { get; set; }

    }
}
