/*
 * Phone event record: call, caller and client ids, the event, intent and line, all as strings.
 */
namespace PrideNix.DesktopApp.Core.Models
{
    public interface IPhoneEvent
    {
        string CallId { get; set; }
        string CallerId { get; set; }
        string Event { get; set; }
        string Intent { get; set; }
        string ClientId { get; set; }
        string Line { get; set; }

    }
}
