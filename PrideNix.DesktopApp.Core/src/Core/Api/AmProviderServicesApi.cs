/*
 * Wraps the provider-services endpoints for clients, schedules, message templates, statistics,
 * preferences, one-time-code login steps and instant virtual visits. Every method builds a new
 * ApiCallParameters, fills in query, URL-segment or body values, and returns the awaited result of
 * GetData, PostData or PutData from ApiBase. The resource paths are relative to the base address
 * set in the constructor. Calls on account data attach the access token read from
 * ApplicationController at call time, while the server-discovery and one-time-code posts attach
 * none. No state is kept between calls, so the methods can be called in any order.
 */
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Models;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;

namespace PrideNix.DesktopApp.Core.Api
{
    /// <summary>
    /// Wrapper around calls to AmProviderServicesApi
    /// </summary>
    public class AmProviderServicesApi : ApiBase
    {  
        public AmProviderServicesApi()
        {
            SetDefaultUri("https://dev.appointments.example/providerservices/v1");
        }

        public override void Init()
        {
            base.Init();
        }

        public override string GetAutorizationToken()
        {
            // The token is read on every call, so each request uses whatever token the application
            // holds at that moment.
            return ApplicationController.Instance.AccessToken;
        }      

        /// <summary>
        /// Get account labels
        /// </summary>
        public async Task<ApiResponse<System.Dynamic.ExpandoObject>> GetLabels()
        {
            // Only the token is sent. The reply is read into an ExpandoObject, so the labels
            // arrive as dynamic members and not as a fixed type.
            var parameters = new ApiCallParameters();
            parameters.AccessToken = this.GetAutorizationToken();

            return await this.GetData<ExpandoObject>("accounts/me/labels", parameters);
        }

        /// <summary>
        /// Get client name form a search querey
        /// </summary>
        public async Task<ApiResponse<System.Collections.ObjectModel.ObservableCollection<string>>> GetPatientNamesAsync(string query)
        {
            var parameters = new ApiCallParameters();
            parameters.AccessToken = this.GetAutorizationToken();
            parameters.AddParameter("searchQuery", query, RestSharp.ParameterType.QueryString);
            // Ten results are requested. The query is passed as given, so null or empty input is
            // sent to the service unchanged.
            parameters.AddParameter("numberOfResults", 10, RestSharp.ParameterType.QueryString);

            return await this.GetData<System.Collections.ObjectModel.ObservableCollection<string>>("clientnames/autocomplete", parameters);
        }

        /// <summary>
        /// Get all the patients
        /// </summary>
        public async Task<ApiResponse<System.Collections.ObjectModel.ObservableCollection<PatientDto>>> GetPatientsAsync(string nameLike)
        {
            var parameters = new ApiCallParameters();
            parameters.AccessToken = this.GetAutorizationToken();
            parameters.AddParameter("searchString", nameLike, RestSharp.ParameterType.QueryString);
            // Up to 100 clients matching nameLike are requested, and this method has no paging
            // parameter for more.
            parameters.AddParameter("nbClients", 100, RestSharp.ParameterType.QueryString);

            return await this.GetData<System.Collections.ObjectModel.ObservableCollection<PatientDto>>("clients", parameters);
        }

        /// <summary>
        /// Get detailed patient information
        /// </summary>
        public async Task<ApiResponse<PatientDto>> GetPatientAsync(string id, bool full = false)
        {
            var parameters = new ApiCallParameters();
            parameters.AccessToken = this.GetAutorizationToken();
            // As a UrlSegment, id fills the {id} placeholder in "clients/{id}" and does not go
            // into the query string.
            parameters.AddParameter("id", id, RestSharp.ParameterType.UrlSegment);

            // full sets all three filters together. true asks for upcoming reminders, upcoming
            // appointments and pets, and false sends None, None and false.
            if (full)
            {
                parameters.AddParameter("remindersEventFilter", "Upcoming", RestSharp.ParameterType.QueryString);
                parameters.AddParameter("appointmentsEventFilter", "Upcoming", RestSharp.ParameterType.QueryString);
                parameters.AddParameter("includePets", "true", RestSharp.ParameterType.QueryString);
            }
            else
            {
                parameters.AddParameter("remindersEventFilter", "None", RestSharp.ParameterType.QueryString);
                parameters.AddParameter("appointmentsEventFilter", "None", RestSharp.ParameterType.QueryString);
                parameters.AddParameter("includePets", "false", RestSharp.ParameterType.QueryString);
            }

            return await this.GetData<PatientDto>("clients/{id}", parameters);
        }

        /// <summary>
        /// Get upcoming appointments for the time And X days later
        /// </summary>
        public async Task<ApiResponse<List<AppointmentDto>>> GetSchedulesFast(DateTime startDate, DateTime endDate, bool includeClientInfo = false)
        {
            var parameters = new ApiCallParameters();
            parameters.AccessToken = this.GetAutorizationToken();
            parameters.AddParameter("withBlankProviders", "true", RestSharp.ParameterType.QueryString); // required           
            // Only the date part is sent, so the times in startDate and endDate are dropped. A
            // range from 14:00 one day to 09:00 the next goes out as those two whole dates.
            parameters.AddParameter("dateFrom", startDate.ToString("yyyy-MM-dd"), RestSharp.ParameterType.QueryString); // required
            parameters.AddParameter("dateTo", endDate.ToString("yyyy-MM-dd"), RestSharp.ParameterType.QueryString); // required
            parameters.AddParameter("withClientData", includeClientInfo, RestSharp.ParameterType.QueryString); // required
            // Block-offs are excluded here, while GetAllConfirmationsAsync in the appointments
            // wrapper asks for them with true.
            parameters.AddParameter("includeBlockoffs", false, RestSharp.ParameterType.QueryString); // required
            parameters.AddParameter("noRecipientsList", "true", RestSharp.ParameterType.QueryString);

            return await this.GetData<List<AppointmentDto>>("schedule/fast", parameters);
        }

        /// <summary>
        /// Get message templates
        /// </summary>
        public async Task<ApiResponse<List<MessageTemplate>>> GetMessageTemplates()
        {
            var parameters = new ApiCallParameters();
            parameters.AccessToken = this.GetAutorizationToken();

            // Every template is fetched with just the token, and BuildMessageText then takes a
            // single templateId.
            return await this.GetData<List<MessageTemplate>>("messagetemplates/all", parameters);
        }

        /// <summary>
        /// Get message template message text
        /// </summary>
        public async Task<ApiResponse<MessageFromTemplate>> BuildMessageText(
            string templateId, string appointmentId, string clientId)
        {
            var parameters = new ApiCallParameters();
            parameters.AccessToken = this.GetAutorizationToken();

            // Throws ArgumentException when both ids are null or empty, and nothing has been sent
            // at that point.
            if (string.IsNullOrEmpty(appointmentId) && string.IsNullOrEmpty(clientId))
                throw new ArgumentException("appointmentId or clientId argument missing");

            parameters.AddParameter("templateId", templateId, RestSharp.ParameterType.QueryString);

            // When both ids are given, appointmentId wins and clientId is dropped. clientId is
            // sent under the name "patientId".
            if (!string.IsNullOrEmpty(appointmentId)) // for appoint message, one item is enough to share with client
                parameters.AddParameter("appointmentId", appointmentId, RestSharp.ParameterType.QueryString);
            else
                parameters.AddParameter("patientId", clientId, RestSharp.ParameterType.QueryString);

            return await this.GetData<MessageFromTemplate>("messagetemplates", parameters);
        }

        /// <summary>
        /// Get appointment statistics
        /// </summary>
        public async Task<ApiResponse<Models.Statistics.AppointmentStatistics>> GetAppointmentStatistics()
        {
            // The four statistics calls differ only in resource path and result type, and each one
            // sends just the token.
            var parameters = new ApiCallParameters();
            parameters.AccessToken = this.GetAutorizationToken();
        
            return await this.GetData<Models.Statistics.AppointmentStatistics>("statistics/appointmentsCount", parameters);
        }

        /// <summary>
        /// Get confirmation statistics
        /// </summary>
        public async Task<ApiResponse<Models.Statistics.ConfirmationStatistics>> GetConfirmationStatistics()
        {
            var parameters = new ApiCallParameters();
            parameters.AccessToken = this.GetAutorizationToken();

            return await this.GetData<Models.Statistics.ConfirmationStatistics>("statistics/confirmationsCount", parameters);
        }

        /// <summary>
        /// Get client statistics
        /// </summary>
        public async Task<ApiResponse<Models.Statistics.ClientStatistics>> GetClientStatistics()
        {
            var parameters = new ApiCallParameters();
            parameters.AccessToken = this.GetAutorizationToken();

            return await this.GetData<Models.Statistics.ClientStatistics>("statistics/clientsCount", parameters);
        }

        /// <summary>
        /// Get ols request statistics
        /// </summary>
        public async Task<ApiResponse<Models.Statistics.OlsStatistics>> GetOlsStatistics()
        {
            var parameters = new ApiCallParameters();
            parameters.AccessToken = this.GetAutorizationToken();

            return await this.GetData<Models.Statistics.OlsStatistics>("statistics/olsRequests", parameters);
        }

        /// <summary>
        /// Get the base api url for a user
        /// </summary>
        public async Task<ApiResponse<ApiDiscovery>> GetBaseApiUrl(string forApiUser)
        {
            var parameters = new ApiCallParameters();
            // The user name is posted in the body with no access token attached.
            parameters.Body = new { username = forApiUser };
            return await this.PostData<ApiDiscovery>("serversDiscovery/_byAppliUser", parameters);
        }

        /// <summary>
        /// Posts the code alone, with no token, and reads the reply as ChallengesResponse.
        /// </summary>
        public async Task<ApiResponse<ChallengesResponse>> OtacChallenges(string code)
        {
            var parameters = new ApiCallParameters();
            parameters.Body = new { code = code };
            return await this.PostData<ChallengesResponse>("otacChallenges", parameters);
        }

        /// <summary>
        /// Posts the chosen challengeOption together with the code, with no token, and reads the
        /// reply as OtacConnectionsResponse.
        /// </summary>
        public async Task<ApiResponse<OtacConnectionsResponse>> OtacConnections(string challengeOption, string code)
        {
            var parameters = new ApiCallParameters();
            parameters.Body = new { challengeOption = challengeOption, code = code };
            return await this.PostData<OtacConnectionsResponse>("otacConnections", parameters);
        }

        /// <summary>
        /// The reply body is read as a bare int.
        /// </summary>
        public async Task<ApiResponse<int>> OtacResends(string code)
        {           
            var parameters = new ApiCallParameters();
            parameters.Body = new { code = code };
            return await this.PostData<int>("otacResends", parameters);
        }

        /// <summary>
        /// Get general preferences
        /// </summary>
        public async Task<ApiResponse<GeneralPreferences>> GetGeneralPreferences()
        {
            var parameters = new ApiCallParameters();
            parameters.AccessToken = this.GetAutorizationToken();

            return await this.GetData<GeneralPreferences>("accounts/me/preferences", parameters);
        }

        /// <summary>
        /// Put general preferences
        /// </summary>
        public async Task<ApiResponse<object>> PutGeneralPreferences(GeneralPreferences pref)
        {
            var parameters = new ApiCallParameters();
            parameters.AccessToken = this.GetAutorizationToken(); 
            // The whole GeneralPreferences object becomes the body, and the reply is read as a
            // plain object.
            parameters.Body = pref;
            
            return await this.PutData<object>("accounts/me/preferences", parameters);
        }

        /// <summary>
        /// Get chat preferences
        /// </summary>
        public async Task<ApiResponse<ChatPreferences>> GetChatPreferences(string deviceId)
        {
            var parameters = new ApiCallParameters();
            // These two values use the AddParameter overload without a ParameterType, so they are
            // placed wherever ApiCallParameters puts them by default. PutChatPreferences sets
            // QueryString for the same values explicitly.
            parameters.AddParameter("deviceType", "Desktop");
            parameters.AddParameter("deviceId", deviceId);
            parameters.AccessToken = this.GetAutorizationToken();

            return await this.GetData<ChatPreferences>("accounts/me/preferences/chat", parameters);
        }

        /// <summary>
        /// Put chat preferences
        /// </summary>
        public async Task<ApiResponse<object>> PutChatPreferences(string deviceId, ChatPreferences pref)
        {
            var parameters = new ApiCallParameters();
            parameters.AddParameter("deviceType", "Desktop", RestSharp.ParameterType.QueryString);
            parameters.AddParameter("deviceId", deviceId, RestSharp.ParameterType.QueryString);
            // forAllOtherDevices is always sent as false.
            parameters.AddParameter("forAllOtherDevices", false, RestSharp.ParameterType.QueryString);
            parameters.AccessToken = this.GetAutorizationToken();
            parameters.Body = pref;

            return await this.PutData<object>("accounts/me/preferences/chat", parameters);
        }
        /// <summary>
        /// Build vitual visit
        /// </summary>
        public async Task<ApiResponse<ExpandoObject>> BuildInstantVirtualVisit(string clientId, string petId, VirtualVisitPayload payload)
        {
            var parameters = new ApiCallParameters();
            // clientId and petId go in the query string while payload becomes the body, and the
            // reply is read into an ExpandoObject.
            parameters.AddParameter("clientId", clientId, RestSharp.ParameterType.QueryString);
            parameters.AddParameter("petId", petId, RestSharp.ParameterType.QueryString);
            parameters.Body = payload;
            parameters.AccessToken = this.GetAutorizationToken();

            return await this.PostData<ExpandoObject>("instantVirtualVisits", parameters);
        }
    }
}
