using RestSharp;
using System.Collections.Generic;

namespace PrideNix.DesktopApp.Core.Api
{
    /// <summary>
    /// Per-request options for ApiBase. Collections start empty, so the Headers and Parameters
    /// lists can be added to right away.
    /// </summary>
    public class ApiCallParameters
    {
        private string _accessToken;
        public ApiCallParameters()
        {
            this.Body = null;
            this.Parameters = new List<Parameter>();
            this.Headers = new Dictionary<string, string>();
            this.RequiresAuthorization = false;
            this.File = null;
        }

        /// <summary>
        /// With no type given, the parameter goes in the query string.
        /// </summary>
        public void AddParameter(string name, object value)
        {
            this.Parameters.Add(new Parameter(name, value, ParameterType.QueryString));
        }

        public void AddParameter(string name, object value, ParameterType type)
        {
            this.Parameters.Add(new Parameter(name, value, type));
        }

        public void AddParameter(string name, object value, string contentType, ParameterType type)
        {
            this.Parameters.Add(new Parameter(name, value, contentType, type));
        }

        public void AddHeader(string name, string value)
        {
            // Dictionary.Add throws if the same header name is added twice.
            this.Headers.Add(name, value);
        }

        public object Body { get; set; }

        public List<Parameter> Parameters { get; set; }

        public Dictionary<string, string> Headers { get; set; }

        public (string, string)? File { get; set; }

        public bool RequiresAuthorization { get; set; }

        /// <summary>
        /// if the api call would require the authenticated user token to call but should be executed with another token
        /// the AccessToken of the ApiCall can be set tu that other token, in this case the RequireAuthorization property is not needed
        /// </summary>
        public string AccessToken { 
            get
            {
                return _accessToken;
            }
            // A non-empty token turns authorization on, and clearing it later doesn't turn it back
            // off.
            set
            {
                _accessToken = value;
                if (!string.IsNullOrEmpty(value))
                    RequiresAuthorization = true;
            }
        }
    }
}
