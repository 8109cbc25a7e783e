namespace PrideNix.DesktopApp.Plugins.Meldania.Models
{
    public class MeldaniaNotificationType
    {
        /// <summary>
        /// Notification type string that MeldaniaController's event filter matches on.
        /// </summary>
        public const string Notification = "MeldaniaEligibleAppointmentNotification";

        /// <summary>
        /// Protected constructor keeps this a holder for constants rather than something to
        /// instantiate.
        /// </summary>
        protected MeldaniaNotificationType()
        {
        }
    }
}
