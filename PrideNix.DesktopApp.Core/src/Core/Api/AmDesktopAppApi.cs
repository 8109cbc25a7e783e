/*
 * Opens and renews sessions with the desktop-app service by posting to its connections resources
 * and returning the ConnectionData in the reply. The two login calls each send a body with
 * username and password. One sends them empty and adds the uid as a query value. Neither attaches
 * an access token, since they run before one exists. The refresh call sends the current access
 * token both as the request token and as a query value, alongside the refresh token.
 */
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Logging;
using PrideNix.DesktopApp.Core.Models;
using Newtonsoft.Json;
using System;
using System.ComponentModel.Composition;
using System.Net;
using System.Threading.Tasks;

namespace PrideNix.DesktopApp.Core.Api
{
    /// <summary>
    /// Wrapper around calls to AmDesktopAppApi
    /// </summary>
    public class AmDesktopAppApi : ApiBase
    {
        private static Logger _logger = new Logger(typeof(AmDesktopAppApi));

        public AmDesktopAppApi()
        {
            SetDefaultUri("https://api-dev.appointments.example/amdesktopappapi/v1");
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
        /// Perform login action using a uid
        /// </summary>
        /// <param name="uid">Connection uid</param>
        /// <returns>If login was successfull returns an authorizationToken</returns>
        public async Task<ApiResponse<ConnectionData>> MakeConnectionByUIdAsync(string uid)
        {
            // The body still carries both credential fields, set to empty strings, and the uid
            // goes in the query string.
            var body = new
            {
                username = "",
                password = "",
            };

            var parameters = new ApiCallParameters();
            parameters.Body = body;
            parameters.AddParameter("uid", uid, RestSharp.ParameterType.QueryString);

            return await this.PostData<ConnectionData>("connections", parameters);
        }

        /// <summary>
        /// Perform login action
        /// </summary>
        /// <param name="username">Account name</param>
        /// <param name="password">Account password</param>
        /// <returns>If login was successfull returns an authorizationToken</returns>
        public async Task<ApiResponse<ConnectionData>> MakeConnectionAsync(string username, string password)
        {
            var body = new
            {
                username = username,
                password = password,
            };

            var parameters = new ApiCallParameters();
            parameters.Body = body;

            return await this.PostData<ConnectionData>("connections", parameters);
        }

        /// <summary>
        /// Refresh access token
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="refreshToken"></param>
        public async Task<ApiResponse<ConnectionData>> RefreshConnectionAsync(string accessToken, string refreshToken)
        {
            // A null refresh token returns a 406 NotAcceptable error response without sending any
            // request. An empty string is not caught here and is sent on.
            if (refreshToken == null)
            {
                return ApiResponse.Error<ConnectionData>("invalid refresh token", HttpStatusCode.NotAcceptable);
            }

            var parameters = new ApiCallParameters();
            parameters.AccessToken = accessToken;
            parameters.AddParameter("accessToken", accessToken, RestSharp.ParameterType.QueryString);
            parameters.AddParameter("refreshToken", refreshToken, RestSharp.ParameterType.QueryString);

            return await this.PostData<ConnectionData>("connections/refresh", parameters);
        }

        #endregion
    }
}
