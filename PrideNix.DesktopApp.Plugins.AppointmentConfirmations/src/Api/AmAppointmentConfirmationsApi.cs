/*
 * Wraps a REST service for appointment confirmations that is registered with the application as an
 * API component, and returns its two calls as typed ApiResponse results. Each call builds
 * ApiCallParameters carrying the current access token. It then passes a relative path to the
 * inherited GetData, which resolves it against the default base URI set in the constructor.
 */
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Extensibility;
using PrideNix.DesktopApp.Plugins.AppointmentConfirmations.Models;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PrideNix.DesktopApp.Plugins.AppointmentConfirmations.Api
{
    [ExportApplicationComponent(typeof(Core.Api.IApi), "AppointmentConfirmationsApi", "Api")]
    public class AmAppointmentConfirmationsApi : Core.Api.ApiBase
    {
        public AmAppointmentConfirmationsApi() : base()
        {
            SetDefaultUri("https://confirmations.example/amappointmentconfirmationsapi/v1/");
        }

        public sealed override void Init()
        {
            base.Init();
        }

        public override string GetAutorizationToken()
        {
            return ApplicationController.Instance.AccessToken;
        }

        public async Task<ApiResponse<Appointment>> GetAppointmentFromCommunicationId(string communicationId)
        {
            var parameters = new ApiCallParameters
            {
                AccessToken = GetAutorizationToken()
            };
            parameters.AddParameter("id", communicationId, ParameterType.UrlSegment);


            // The doubled braces in the interpolated string produce a literal {id} placeholder,
            // which the UrlSegment parameter added above fills with the communication id.
            return await GetData<Appointment>($"confirmations/{{id}}", parameters);
        }


        public async Task<ApiResponse<List<Appointment>>> GetAppointmentConfirmations(DateTime from, DateTime to, bool confirmed)
        {
            var parameters = new ApiCallParameters
            {
                AccessToken = GetAutorizationToken()
            };

            // Both dates are cut to midnight and written in DateTime's default string form, and
            // the flag is written as True or False.
            return await GetData<List<Appointment>>($"confirmations/all?from={from.Date}&to={to.Date}&confirmed={confirmed}", parameters);
        }
    }
}
