/*
 * Wraps the appointment-request endpoints of a REST service. Each public method builds a fresh
 * ApiCallParameters carrying the current access token, adds path-segment and query-string values,
 * and passes a relative route to the base class: GetData for reads, PostData for actions. Route
 * placeholders such as {id} are filled from the parameter added under the same name with
 * ParameterType.UrlSegment. No state is kept between calls apart from the base URI set in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using Newtonsoft.Json.Linq;
using PrideNix.DesktopApp.Core.Extensibility;
using PrideNix.DesktopApp.Core.Utils;
using PrideNix.DesktopApp.Core.Plugins;
using PrideNix.DesktopApp.Plugins.IntegratedOlsAppointments.Models;
using Newtonsoft.Json;
using RestSharp;

namespace PrideNix.DesktopApp.Plugins.IntegratedOlsAppointments.Api {
  [ExportApplicationComponent(typeof(IApi), "AmIntegratedAppointmentRequestsApi", "Api")]
  public class AmIntegratedAppointmentRequestsApi : ApiBase {

    /// <summary>
    /// Sent to the server as the member name via ToString, so renaming a member changes the
    /// eventFilter query value the server receives.
    /// </summary>
    public enum EventFilter { ActedUpon, NotActedUpon, All }

    public AmIntegratedAppointmentRequestsApi() {
      SetDefaultUri("https://scheduling-dev.example/amappointmentrequestsapi/v1/");
    }

    public sealed override void Init() {
      base.Init();
    }

    /// <summary>
    /// The token is read from the application controller on every call rather than cached, so a
    /// refreshed token is picked up by the next request.
    /// </summary>
    public override string GetAutorizationToken() {
      return ApplicationController.Instance.AccessToken;
    }

    /// <summary>
    /// The id fills the {id} path segment, and the response is deserialized into a single
    /// OlsAppointment.
    /// </summary>
    public async Task<ApiResponse<OlsAppointment>> GetAppointmentRequestFromApptId(string appointmentId) {
      var parameters = new ApiCallParameters() { AccessToken = GetAutorizationToken() };
      parameters.AddParameter("id", appointmentId, ParameterType.UrlSegment);
      return await GetData<OlsAppointment>("appointmentRequests/{id}", parameters);
    }
    
    /// <summary>
    /// Returns one page of requests: top sets the page size (nbAppointments, default 100) and
    /// pageNumber picks the page. Blank providers are always included and recipient lists always
    /// suppressed, while client data is requested only when includeClientInfo is true.
    /// </summary>
    public async Task<ApiResponse<List<OlsAppointment>>> GetAppointmentRequests(int pageNumber, EventFilter filter, bool includeClientInfo = false, int top = 100) {

      var parameters = new ApiCallParameters();
      parameters.AccessToken = GetAutorizationToken();
      parameters.AddParameter("nbAppointments", top, ParameterType.QueryString);
      parameters.AddParameter("withBlankProviders", "true", ParameterType.QueryString);
      parameters.AddParameter("withClientData", includeClientInfo, ParameterType.QueryString);
      parameters.AddParameter("noRecipientsList", "true", ParameterType.QueryString);
      parameters.AddParameter("eventFilter", filter.ToString(), ParameterType.QueryString);
      parameters.AddParameter("pageNumber", pageNumber, ParameterType.QueryString);

      return await GetData<List<OlsAppointment>>("appointmentRequests", parameters);
    }

    /// <summary>
    /// Posts with no body. The id goes in the path and host is sent as a query value.
    /// </summary>
    public async Task<ApiResponse<string>> Archive(string id, string host) {
      ApiCallParameters parameters = new ApiCallParameters();
      parameters.AccessToken = GetAutorizationToken();
      parameters.AddParameter("id", id, ParameterType.UrlSegment);
      parameters.AddParameter("host", host, ParameterType.QueryString);
      return await PostData<string>("appointmentRequests/{id}/archive", parameters);
    }

    /// <summary>
    /// The confirmation message is sent as a query value alongside host, not in a request body.
    /// </summary>
    public async Task<ApiResponse<string>> Confirm(string id, string message, string host) {
      ApiCallParameters parameters = new ApiCallParameters();
      parameters.AccessToken = GetAutorizationToken();
      parameters.AddParameter("id", id, ParameterType.UrlSegment);
      parameters.AddParameter("host", host, ParameterType.QueryString);
      parameters.AddParameter("message", message, ParameterType.QueryString);
      return await PostData<string>("appointmentRequests/{id}/confirm", parameters);
    }

    /// <summary>
    /// The proposed date is sent as the proposedDate query value.
    /// </summary>
    public async Task<ApiResponse<string>> Reschedule(string id, DateTime proposedDate, string host) {
      ApiCallParameters parameters = new ApiCallParameters();
      parameters.AccessToken = GetAutorizationToken();
      parameters.AddParameter("id", id, ParameterType.UrlSegment);
      parameters.AddParameter("proposedDate", proposedDate, ParameterType.QueryString);
      return await PostData<string>("appointmentRequests/{id}/reschedule", parameters);
    }

    /// <summary>
    /// sendBySms defaults to false, so the reply goes by SMS only when the caller asks for it.
    /// </summary>
    public async Task<ApiResponse<string>> Reply(string id, string message, string host, bool sms = false) {
      ApiCallParameters parameters = new ApiCallParameters();
      parameters.AccessToken = GetAutorizationToken();
      parameters.AddParameter("id", id, ParameterType.UrlSegment);
      parameters.AddParameter("message", message, ParameterType.QueryString);
      parameters.AddParameter("sendBySms", sms, ParameterType.QueryString);
      parameters.AddParameter("host", host, ParameterType.QueryString);
      return await PostData<string>("appointmentRequests/{id}/reply", parameters);
    }
  }
}
