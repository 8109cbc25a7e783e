namespace PrideNix.DesktopApp.Core.Models
{
    /// <summary>
    /// This is what the software would request that Hub create
    /// Is on OLS we don't want appointments to be created we just want to record that they where created
    /// </summary>    
    public interface IAppointment : IAppointmentBase
    {
        /// <summary>
        /// Ids link the record to the appointment and the originating communication.
        /// </summary>
        string AppointmentId { get; set; }
        string CommunicationId { get; set; }
        string City { get; set; }
        string Reason { get; set; }
        string Duration { get; set; }

    }
}
