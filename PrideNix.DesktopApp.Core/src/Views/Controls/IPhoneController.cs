/*
 * Single method taking a Notification model to show phone notification details.
 */
using PrideNix.DesktopApp.Core.Models;

namespace PrideNix.DesktopApp.Views.Controls
{
    public interface IPhoneController
    {
        void ShowPhoneNotificationDetails(Notification notification);
    }
}
