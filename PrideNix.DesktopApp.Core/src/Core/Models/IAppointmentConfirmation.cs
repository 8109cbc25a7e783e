/*
 * Appointment record that adds appointment and communication ids.
 */
namespace PrideNix.DesktopApp.Core.Models
{
    public interface IAppointmentConfirmation : IAppointmentBase
    {
        string AppointmentId { get; set; }

        string CommunicationId { get; set; }
    }
}
