/*
 * Contract for the main window: taskbar visibility and window state, switching tabs and flyouts,
 * opening settings and feedback, setting the title, and starting a prepare action.
 */
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Models;
using System.Threading.Tasks;
using System.Windows;

namespace PrideNix.DesktopApp.Core.Views
{
    public interface IMainWindow
    {
        bool ShowInTaskbar { get; set; }
        WindowState WindowState { get; set; }

        bool FlyoutIsOpen();
        bool FlyoutIsOpen(string name);
        void ShowTab(string name);
        string GetActiveTab();
        void ShowFlyout(string name);
        void HideFlyout();
        void ShowSettings();
        void ShowFeedback();
        /// <summary>
        /// Takes the patient request as an unawaited task, so the caller need not wait for it;
        /// appointmentId is optional and defaults to null.
        /// </summary>
        void ShowPrepareAction(Task<ApiResponse<PatientDto>> patientCall, string appointmentId = null);
        void ShowWindow();

        void SetTitle(string title);
    }
}
