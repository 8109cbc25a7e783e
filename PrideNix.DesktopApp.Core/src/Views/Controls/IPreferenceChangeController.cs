/*
 * Single method taking a Notification model to show preference notification details.
 */
using PrideNix.DesktopApp.Core.Models;

namespace PrideNix.DesktopApp.Views.Controls
{
    public interface IPreferenceChangeController
    {
        void ShowPreferenceNotificationDetails(Notification notification);
    }
}
