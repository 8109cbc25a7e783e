/*
 * Wraps the reviews web service. Each call builds an ApiCallParameters carrying the current
 * application access token and adds URL-segment or query-string parameters. It then passes a
 * relative resource path to the inherited GetData or PostData, which resolves it against the base
 * address set in the constructor. GetReview and FlagReview put the review id into the {id}
 * segment, and GetReviews asks for one page of reviews received in a date range.
 */
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Plugins.Reviews.Models;
using RestSharp;
using System;
using System.Threading.Tasks;
namespace PrideNix.DesktopApp.Plugins.Reviews.Api
{
    using PrideNix.DesktopApp.Core.Extensibility;
    using System.Collections.Generic;

		[ExportApplicationComponent(typeof(IApi), "ReviewsApi", "Api")]
	public class ReviewsApi : ApiBase
	{

		public enum EventFilter
		{
			ActedUpon,
			NotActedUpon,
			All
		}

		public ReviewsApi()
		{
			SetDefaultUri("https://reviews.example/amreviewsapi/v1/");
		}

		public sealed override void Init()
		{
			base.Init();
		}

		public override string GetAutorizationToken()
		{
			return ApplicationController.Instance.AccessToken;
		}

		public async Task<ApiResponse<Review>> GetReview(string reviewId)
		{

			var parameters = new ApiCallParameters
			{
				AccessToken = GetAutorizationToken()
			};

			// The parameter name "id" must match the {id} placeholder in the resource path below,
			// or the segment is not substituted.
			parameters.AddParameter("id", reviewId, ParameterType.UrlSegment);

			return await GetData<Review>("Reviews/{id}", parameters);
		}

		public async Task<ApiResponse<List<Review>>> GetReviews(int pageNumber, DateTime dateFrom, DateTime dateTo)
		{
			var parameters = new ApiCallParameters
			{
				AccessToken = GetAutorizationToken()
			};

			// Requests every publish status received between the two dates; PageNumber selects the page.
			parameters.AddParameter("PublishStatus", "all", ParameterType.QueryString);
			parameters.AddParameter("PageNumber", pageNumber, ParameterType.QueryString);
			// Only the date part is sent, in yyyy-MM-dd form, so any time of day on dateFrom or
			// dateTo is dropped.
			parameters.AddParameter("DateFrom", dateFrom.ToString("yyyy-MM-dd"), ParameterType.QueryString);
			parameters.AddParameter("DateTo", dateTo.ToString("yyyy-MM-dd"), ParameterType.QueryString);

			return await GetData<List<Review>>("Reviews", parameters);
		}

		public async Task<ApiResponse<string>> FlagReview(string reviewId)
		{
			var parameters = new ApiCallParameters
			{
				AccessToken = GetAutorizationToken()
			};

			parameters.AddParameter("id", reviewId, ParameterType.UrlSegment);

			// The review id is sent only in the URL; no body parameters are added.
			return await PostData<string>("Reviews/{id}/flag", parameters);
		}
	}
}
