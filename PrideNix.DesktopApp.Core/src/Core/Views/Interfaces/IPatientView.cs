/*
 * Accepts a patient either already loaded or as a pending API response, plus an optional
 * appointment id.
 */
using PrideNix.DesktopApp.Core.Models;
using System.Threading.Tasks;

namespace PrideNix.DesktopApp.Core.Views.Interfaces
{
    public interface IPatientView
    {
        void SetPatient(PatientDto patient, string appointmentId = null);
        void SetPatient(Task<Api.ApiResponse<PatientDto>> patient, string appointmentId = null);
    }
}
