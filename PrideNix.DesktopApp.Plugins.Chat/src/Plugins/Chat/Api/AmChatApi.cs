using System.Threading.Tasks;
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Extensibility;
using PrideNix.DesktopApp.Core.Models;
using RestSharp;
using System.Collections.Generic;
using System.Dynamic;
using PrideNix.DesktopApp.Plugins.Chat.Models;

namespace PrideNix.DesktopApp.Plugins.Chat.Api
{
    [ExportApplicationComponent(typeof(IApi), "ChatApi", "Api")]
    public class AmChatApi : ApiBase
    {
        public AmChatApi()
        {
            // Base address only; every call below passes a path relative to it.
            SetDefaultUri("https://api.example/AmChatApi/v1");
        }

        public override void Init()
        {
            base.Init();
        }

        /// <summary>
        /// Every authorized call reads the current token at call time, so a token refreshed after
        /// sign-in is picked up.
        /// </summary>
        public override string GetAutorizationToken()
        {
            return ApplicationController.Instance.AccessToken;
        }

        public async Task<ApiResponse<AccountMeResponse>> Me()
        {
            var parameters = new ApiCallParameters()
            {
                AccessToken = GetAutorizationToken()
            };

            return await GetData<AccountMeResponse>(@"accounts/me", parameters);
        }

        /// <summary>
        /// Creates a new Connection record after successful authentication.
        /// </summary>
        public async Task<ApiResponse<ConnectionData>> ConnectionsAsync(string username, string password)
        {
            var parameters = new ApiCallParameters()
            {
                Body = new
                {
                    username,
                    password
                },
                RequiresAuthorization = false,
            };

            // Sends the credentials with RequiresAuthorization off, since no token exists before
            // this call succeeds.
            var response = await PostData<ConnectionData>(@"connections", parameters);
            if (response.Ok)
            {
                // The login hook runs only when the service accepts the credentials; a failed
                // sign-in returns the response untouched.
                await OnApiLogin();
            }

            return response;
        }

        public async Task<ApiResponse<CommunicationMessageModel>> GetMessage(string messageId)
        {
            var parameters = new ApiCallParameters()
            {
                AccessToken = GetAutorizationToken()
            };
            // Fills the {id} segment of the path below, so the message id is escaped as part of
            // the URL.
            parameters.AddParameter("id", messageId, ParameterType.UrlSegment);

            return await GetData<CommunicationMessageModel>(@"messages/{id}", parameters);
        }

        public async Task<ApiResponse<ExpandoObject>> MarkAsRead(string messageId)
        {
            var parameters = new ApiCallParameters()
            {
                AccessToken = GetAutorizationToken()
            };
            parameters.AddParameter("id", messageId, ParameterType.UrlSegment);

            var response = await PostData<ExpandoObject>(@"messages/{id}/markAsRead", parameters);

            // This endpoint is not using the default response structure {data, message, sucess}
            IDictionary<string, object> data = response.Data;
            // Ok here only means the HTTP call worked; the body's own success flag decides the
            // result, and a missing or non-bool flag leaves Ok as it was.
            if (response.Ok && data != null && data.ContainsKey("success") && data["success"] is bool)
            {
                response.Ok = (bool)data["success"];
                if (data.ContainsKey("message"))
                    response.Message = data["message"] as string ?? string.Empty;
            }

            return response;
        }

        public async Task<ApiResponse<CommunicationInfoModel>> SendSMS(MessageSmsPostModel message)
        {
            var parameters = new ApiCallParameters()
            {
                AccessToken = GetAutorizationToken(),
                Body = message,
            };

            return await PostData<CommunicationInfoModel>(@"messages/textMessage/send", parameters);
        }

        public async Task<ApiResponse<CommunicationInfoModel>> SendMMS(MessageMmsPostModel message)
        {
            var parameters = new ApiCallParameters()
            {
                AccessToken = GetAutorizationToken()
            };

            // Form entries need to be added as such. If you add them to the body, then RestSharp
            // will convert the body into a JSON document.
            parameters.AddParameter("PersonId", message.PersonId, ParameterType.GetOrPost);
            parameters.AddParameter("RecipientAddress", message.RecipientAddress, ParameterType.GetOrPost);
            parameters.AddParameter("TextContent", message.TextContent, ParameterType.GetOrPost);
            parameters.AddParameter("LocationId", message.LocationId, ParameterType.GetOrPost);
            // Attaching a file makes the request multipart, so the fields above travel as form
            // parts next to the media.
            parameters.File = ("Media", message.Media);

            return await PostData<CommunicationInfoModel>(@"messages/mms/send", parameters);
        }

        public async Task<ApiResponse<CommunicationInfoModel>> Send(MessagePostModel message)
        {
            var parameters = new ApiCallParameters()
            {
                AccessToken = GetAutorizationToken(),
                Body = message,
            };

            return await PostData<CommunicationInfoModel>(@"messages/send", parameters);
        }

        public async Task<ApiResponse<PersonInformationModel>> GetPersonData(string personId, bool withMessages = true, int numberOfMessages = 100)
        {
            var parameters = new ApiCallParameters()
            {
                AccessToken = GetAutorizationToken()
            };
            
            parameters.AddParameter("id", personId, ParameterType.UrlSegment);
            // Always sent, true or false, so the service never falls back to its own default.
            parameters.AddParameter("withmessages", withMessages, ParameterType.QueryString);
            // The message count is only meaningful with messages; with withMessages false it is
            // left out, e.g. GetPersonData(id, false) sends only withmessages=false.
            if (withMessages)
            {
                parameters.AddParameter("nbMessages", numberOfMessages, ParameterType.QueryString);
            }

            // The doubled braces in the interpolated string give a literal {id} for the UrlSegment
            // parameter to fill.
            return await GetData<PersonInformationModel>($@"person/{{id}}", parameters);
        }

        public async Task<ApiResponse<List<CommunicationInfoModel>>> GetUnreadMessages(string personId)
        {
            var parameters = new ApiCallParameters()
            {
                AccessToken = GetAutorizationToken()
            };

            parameters.AddParameter("id", personId, ParameterType.UrlSegment);

            return await GetData<List<CommunicationInfoModel>>($@"person/{{id}}/unread", parameters);
        }
        /// <summary>
        /// Returns one count entry per client with new messages, for the whole practice rather than
        /// one person.
        /// </summary>
        public async Task<ApiResponse<List<UnreadMessageCountModel>>> GetClientsWithNewMessages()
        {
            var parameters = new ApiCallParameters()
            {
                AccessToken = GetAutorizationToken()
            };

            return await GetData<List<UnreadMessageCountModel>>($@"messages/unreadStatus", parameters);
        }




    }
}
