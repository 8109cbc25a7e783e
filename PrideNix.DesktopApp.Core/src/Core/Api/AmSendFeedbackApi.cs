/*
 * Sends user feedback to the feedback REST API. The constructor sets the default base URI, and
 * SendFeedBack posts a body with the fixed product name and the application's access token.
 */
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Extensibility;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace PrideNix.DesktopApp.Core.Api
{
    [ExportApplicationComponent(typeof(IApi), "AmSendFeedbackApi", "Api")]
    public class AmSendFeedbackApi : ApiBase
    {

        public AmSendFeedbackApi()
        {
            SetDefaultUri("https://api.example/amsendfeedbackapi/v1");
        }

        public override void Init()
        {
            base.Init();
        }

        public override string GetAutorizationToken()
        {
            return ApplicationController.Instance.AccessToken;
        }

        public async Task<ApiResponse<object>> SendFeedBack(string feature, string text, int rating)
        {
            var  appName = "Quarevia Comms Assistant";
            // additionalData is always sent as an empty object, and the rating is passed through
            // as given without a range check.
            var body = new {
                Feature=feature,
                Product = appName,
                Text=text,
                Rating = rating,
                additionalData = new {}
            };
            var parameters = new ApiCallParameters();
            // The token is set here explicitly, and RequiresAuthorization marks the call as
            // authorized.
            parameters.AccessToken = GetAutorizationToken();
            parameters.RequiresAuthorization = true;
            parameters.Body = body;
            return await PostData<object>("FeedBack/send",
                parameters);
        }

    }
}
