/*
 * Builds query-string requests to the appointments service and returns the replies parsed as
 * appointment and recall lists. Each call method creates a new ApiCallParameters, stamps it with
 * the current access token, adds its query values and passes it to GetData from ApiBase. The token
 * is read from ApplicationController on every call and never stored here, so a token replaced
 * after a refresh is used by the next request. The class is exported as an IApi component named
 * AppointmentsApi, so it can be found by composition.
 */
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Extensibility;
using PrideNix.DesktopApp.Core.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace PrideNix.DesktopApp.Core.Api
{
    /// <summary>
    /// Wrapper around calls to AmAppointmentsApi
    /// </summary>
    [ExportApplicationComponent(typeof(IApi), "AppointmentsApi", "Api")]
    public class AmAppointmentsApi : ApiBase
    {
        public AmAppointmentsApi()
        {
            // The base address is set at construction, and the resource paths used below, such as
            // "Schedule/fast" and "Reminders", are relative to it.
            SetDefaultUri("https://dev.appointments.example/amphoneapi/");
        }

        public override void Init()
        {
            base.Init();
        }

        public override string GetAutorizationToken()
        {
            return ApplicationController.Instance.AccessToken;
        }

        #region calls

        /// <summary>
        /// Get upcoming appointments for the time And X days later
        /// </summary>
        public async Task<ApiResponse<List<Models.AppointmentResume>>> GetAppointmentsForNDays(DateTime startDate, int numOfDays)
        {
            // Dates go out with whole seconds and no fraction or offset, so the server receives
            // the local clock value exactly as written.
            var format = "yyyy-MM-ddTHH:mm:ss";

            var parameters = new ApiCallParameters();
            parameters.AccessToken = this.GetAutorizationToken();
            parameters.AddParameter("startDate", startDate.ToString(format), RestSharp.ParameterType.QueryString); // required
            parameters.AddParameter("numberOfDays", numOfDays, RestSharp.ParameterType.QueryString); // required

            return await this.GetData<List<AppointmentResume>>("Schedule/fast", parameters);
        }

        /// <summary>
        /// Get all the confirmations
        /// </summary>
        public async Task<ApiResponse<List<Appointment>>> GetAllConfirmationsAsync(
             int? pageSize, int? pageNumber, DateTime? startDate, DateTime? endDate, bool? unread)
        {
            var format = "yyyy-MM-ddTHH:mm:ss";
            var minDate = DateTime.Today.AddYears(-10);
            var maxDate = DateTime.Today.AddYears(10);

            var parameters = new ApiCallParameters();
            parameters.AccessToken = this.GetAutorizationToken();
            // A null bound is widened to ten years around today: with neither startDate nor
            // endDate, the range runs from today minus ten years to today plus ten years.
            parameters.AddParameter("dateFrom", startDate.GetValueOrDefault(minDate).ToString(format), RestSharp.ParameterType.QueryString); // required
            parameters.AddParameter("dateTo", endDate.GetValueOrDefault(maxDate).ToString(format), RestSharp.ParameterType.QueryString); // required
            parameters.AddParameter("includeBlockOffs", true, RestSharp.ParameterType.QueryString); // required

            return await this.GetData<List<Appointment>>("Schedule/fast", parameters);
        }

        /// <summary>
        /// Get all the recalls for a given date
        /// </summary>
        public async Task<ApiResponse<System.Collections.ObjectModel.ObservableCollection<RecallsDto>>> GetListOfRecallsAsync(
            DateTime date, bool includeClientInfo = true)
        {
            var dateFrom = date;
            // The range covers one day and ends a minute early. A date at midnight gives 00:00 to
            // 23:59 of that day, while a date at 09:30 gives 09:30 to 09:29 the next day, because
            // the time part is kept.
            var dateTo = date.AddDays(1).AddMinutes(-1);

            var format = "yyyy-MM-ddTHH:mm:ss";

            var parameters = new ApiCallParameters();
            parameters.AccessToken = this.GetAutorizationToken();
            parameters.AddParameter("dateFrom", dateFrom.ToString(format), RestSharp.ParameterType.QueryString); // required
            parameters.AddParameter("dateTo", dateTo.ToString(format), RestSharp.ParameterType.QueryString); // required
            parameters.AddParameter("withBlankProviders", "true", RestSharp.ParameterType.QueryString);
            // includeClientInfo is sent as a bool, while the flags around it are sent as the
            // string "true".
            parameters.AddParameter("withClientData", includeClientInfo, RestSharp.ParameterType.QueryString);
            parameters.AddParameter("noRecipientsList", "true", RestSharp.ParameterType.QueryString);

            return await this.GetData<System.Collections.ObjectModel.ObservableCollection<RecallsDto>>("Reminders", parameters);
        }
        #endregion
    }
}
