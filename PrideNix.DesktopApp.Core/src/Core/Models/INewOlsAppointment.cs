namespace PrideNix.DesktopApp.Core.Models
{
    /// <summary>
    /// This is when the office create a appointment, usually from a appointment request
    /// </summary>
    public interface INewOlsAppointment : IAppointmentBase
    {
        /// <summary>
        /// Links the new appointment to the request it came from.
        /// </summary>
        string AppointmentRequestId { get; set; }
        string Reason { get; set; }
        string Duration { get; set; }

    }
}
