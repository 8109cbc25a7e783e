/*
 * Text message record: communication id, direction, ToFrom, message text, first and last name, and
 * a date kept as a string.
 */
namespace PrideNix.DesktopApp.Core.Models
{
    public interface ITextMessage
    {
        string CommunicationId { get; set; }
        string Direction { get; set; }
        string ToFrom { get; set; }
        string Message { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        string Date { get; set; }

    }
}
