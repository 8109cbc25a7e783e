/*
 * Wraps the refills prescription endpoints as a component exported under the IApi contract. Each
 * call builds ApiCallParameters carrying the current access token and passes a relative route to
 * the inherited GetData, which returns an ApiResponse. GetRefills sends the page as a query
 * string, and GetRefill fills the id placeholder of its route from a URL segment parameter.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RestSharp;
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Extensibility;
using PrideNix.DesktopApp.Plugins.Refills.Models;

namespace PrideNix.DesktopApp.Plugins.Refills.Api
{
    [ExportApplicationComponent(typeof(IApi), "RefillsApi", "Api")]
    public class RefillsApi : ApiBase
    {
        public RefillsApi()
        {
            SetDefaultUri("https://api-dev.example/prescriptionsapi/");
        }

        public sealed override void Init()
        {
            base.Init();
        }

        public override string GetAutorizationToken()
        {
            // The token is read again on every call, so a token renewed in ApplicationController
            // is picked up by the next request.
            return ApplicationController.Instance.AccessToken;
        }

        /// <summary>
        /// PageNumber selects the page of refill requests.
        /// </summary>
        public async Task<ApiResponse<List<Refill>>> GetRefills(int pageNumber)
        {
            var apiCallParams = new ApiCallParameters
            {
                AccessToken = GetAutorizationToken()
            };
            apiCallParams.AddParameter("PageNumber", pageNumber, ParameterType.QueryString);
            
            return await this.GetData<List<Refill>>("Prescriptions/refills", apiCallParams);
        }

        public async Task<ApiResponse<Refill>> GetRefill(string id)
        {
            var apiCallParams = new ApiCallParameters
            {
                AccessToken = GetAutorizationToken()
            };

            // UrlSegment makes RestSharp put this value in place of the {id} token in the resource
            // route.
            apiCallParams.AddParameter("id", id, ParameterType.UrlSegment);

            return await this.GetData<Refill>("Prescriptions/refills/{id}", apiCallParams);
        }
    }
}
