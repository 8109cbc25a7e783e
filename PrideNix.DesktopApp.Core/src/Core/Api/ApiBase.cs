/*
 * Base class for REST API clients. Each client reads its base URL from the shared ApiSettings
 * store, builds a RestSharp client from it in Init, and sends every data call through the private
 * Request method. Request turns an ApiCallParameters object into a RestRequest, executes it, and
 * passes the reply to GetResponseData, which maps the status code to an ApiResponse. Init must run
 * before any data call and again after the URL changes; both Register methods re-run it
 * themselves. Failures during execution or mapping come back as an ApiResponse with Ok false, but
 * a missing client or null parameters throw.
 */
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Extensibility;
using PrideNix.DesktopApp.Core.Logging;
using PrideNix.DesktopApp.Core.Models;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;

namespace PrideNix.DesktopApp.Core.Api
{
    /// <summary>
    /// Handler signatures return Task, so whoever raises these events can await the subscribers.
    /// </summary>
    public delegate Task ApiLoginNeededEventHandler(object sender, EventArgs e);
    public delegate Task ApiLoginEventHandler(object sender, EventArgs e);

    public abstract class ApiBase : IApi
    {
        /// <summary>
        /// Static, so one logger serves every subclass instance.
        /// </summary>
        private static Logger _logger = new Logger(typeof(ApiBase));

        /// <summary>
        /// Subclasses supply the bearer token. Request calls this only when a call requires
        /// authorization and carries no AccessToken of its own; a null result means no
        /// Authorization header is sent.
        /// </summary>
        public abstract string GetAutorizationToken();

        /// <summary>
        /// DiscoveryOk and DiscoveryUser are set together when a discovered URL is applied. Once
        /// DiscoveryOk is true, later discovery calls are ignored until something resets it.
        /// </summary>
        public bool DiscoveryOk { get; set; }
        public string DiscoveryUser { get; set; }

        public void RegisterDiscoveredBaseUrl(ApiDiscovery data, string user)
        {
            // Only the first server in the list is used; a null or empty list leaves the URL
            // unchanged.
            if (data.Servers!=null && data.Servers.Count > 0)
                RegisterDiscoveredBaseUrl(data.Servers[0].BaseUrl, user);
        }

        public virtual void RegisterDiscoveredBaseUrl(string baseUrl, string user)
        {
            // Discovery applies only while DiscoveryOk is false and the user differs from
            // DiscoveryUser. It keeps the current path and takes the host, scheme and port from
            // the discovered URL. Example: a current URL on old-host with path /api/v1 and a
            // discovered URL on new-host port 8080 give new-host:8080/api/v1.
            if (!DiscoveryOk && !string.Equals(user, DiscoveryUser))
            {
                UriBuilder discovered = new UriBuilder(baseUrl);
                UriBuilder current = new UriBuilder(Uri);
                current.Host = discovered.Host;
                current.Scheme = discovered.Scheme;
                current.Port = discovered.Port;
                Uri newUri = current.Uri;
                
                // The comparison ignores case. An unchanged URL leaves DiscoveryOk false, so a
                // later discovery can still apply.
                if (!string.Equals(newUri.ToString(),Uri, StringComparison.InvariantCultureIgnoreCase))
                {
                    Uri = newUri.ToString();
                    _logger.Info(() => $"Registering new host for: {GetType()}");                   
                    DiscoveryOk = true;
                    DiscoveryUser = user;
                    // Re-running Init rebuilds the RestClient so that requests go to the new host.
                    this.Init();
                }
            }
        }

        /// <summary>
        /// Replaces the whole base URL, not just the host, and leaves the discovery flags alone. A
        /// string that is not a well-formed absolute URL is logged and dropped.
        /// </summary>
        public virtual void RegisterOverrideBaseUrl(string baseUrl)
        {
            if (!System.Uri.IsWellFormedUriString(baseUrl, UriKind.Absolute))
            {
                _logger.Warn($"URL '{baseUrl}' is not well formed!");
                return;
            }
            var url = new UriBuilder(baseUrl);
            // Init is re-run only when the normalized URL differs from the current one, compared
            // without case.
            if (!string.Equals(url.ToString(), Uri, StringComparison.InvariantCultureIgnoreCase))
            {
                Uri = url.ToString();
                _logger.Info(() => $"Registering new URL for: {GetType()}");
                this.Init();
            }

        }

        public void SetDefaultUri(string uri)
        {
            // Stored under this concrete type's name. AddDefaultSetting adds only missing keys, so
            // a URI already loaded from a settings file wins.
            ApiSettings.Instance.AddDefaultSetting(GetType(), ApiSettings.UriSetting, uri);
        }

        public void SetDefaultSetting(string setting, object value)
        {
            ApiSettings.Instance.AddDefaultSetting(GetType(), setting,value);
        }

        public object GetSetting(string setting)
        {
            // Lookups use GetType().Name, so each subclass reads its own settings section.
            return ApiSettings.Instance.GetApiSetting(GetType(), setting);
        }

        public T GetSetting<T>(string setting)
        {
            return ApiSettings.Instance.GetApiSetting<T>(GetType(), setting);
        }

        public event ApiLoginNeededEventHandler ApiLoginNeeded;
        public event ApiLoginEventHandler ApiLogin;

        protected Task OnApiLoginNeeded()
        {
            return Task.CompletedTask;
        }

        protected Task OnApiLogin()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Cached on first read. If the setting is missing, the cache stays null and the lookup
        /// repeats on the next read.
        /// </summary>
        private string _uri;
        public virtual string Uri
        {
            get
            {
                if (_uri == null)
                    _uri = ApiSettings.Instance.GetApiSetting<string>(GetType(), ApiSettings.UriSetting);
                return _uri;
            }
            protected set
            {
                _uri = value;
            }
        }

        /// <summary>
        /// Null until Init runs; Request throws ApiNotInitializedException while it is null.
        /// </summary>
        private RestClient client;
        public RestClient Client
        {
            get
            {
                return client;
            }
        }

        /// <summary>
        /// Init sets this flag, but Request checks the client field, not the flag.
        /// </summary>
        public bool Initialized { get; set; }

        /// <summary>
        /// Each call replaces the client, so any existing client is discarded. It throws
        /// ArgumentException when no URI is configured.
        /// </summary>
        public virtual void Init()
        {
            if (String.IsNullOrEmpty(Uri))
                throw new ArgumentException($"An {nameof(Api)} needs the {nameof(Uri)} porperty to be set before calling the Init method", nameof(Uri));

            client = new RestClient(Uri);
            client.UserAgent=Utils.UserAgentString.QuareviaCommsAssistantUserAgent;
            _logger.Debug(() => $"Initializing api {GetType().Name}");
            Initialized = true;
        }

        /// <summary>
        /// Reflection dispatch. It scans the runtime type's public methods for a generic method
        /// with the given name, closes it over T, and invokes the first one whose parameter count
        /// matches and whose return type is Task&lt;ApiResponse&lt;T&gt;&gt;. Example:
        /// Call&lt;Foo&gt;("GetItem", 5) runs GetItem&lt;Foo&gt;(5) if that method exists. When
        /// nothing matches, it returns null rather than an error response.
        /// </summary>
        public async Task<ApiResponse<T>> Call<T>(string method, params object[] parameters)
        {
            var t =GetType();
            // A null parameter array counts as zero arguments, so a parameterless method can
            // match.
            var parameterCount = parameters != null ? parameters.Length : 0;
            foreach (var mi in t.GetMethods())
            {
                if (string.Equals(mi.Name,method) && mi.IsGenericMethod)
                {
                    var genericMethod = mi.MakeGenericMethod(typeof(T));
                    if (genericMethod.GetParameters().Length == parameterCount
                        && genericMethod.ReturnType == typeof(Task<ApiResponse<T>>))
                    {
                        return await (Task<ApiResponse<T>>)genericMethod.Invoke(this, parameters);
                    }
                }
            }
            return null;
        }      

        /// <summary>
        /// The four verb methods differ only in the HTTP method they pass. Each rejects null
        /// parameters, and each is virtual so subclasses can wrap calls.
        /// </summary>
        public virtual async Task<ApiResponse<T>> DeleteData<T>(string path, ApiCallParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }
            return await Request<T>(path, Method.DELETE, parameters);
        }

        public virtual async Task<ApiResponse<T>> PutData<T>(string path, ApiCallParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }
            return await Request<T>(path, Method.PUT, parameters);
        }

        public virtual async Task<ApiResponse<T>> PostData<T>(string path, ApiCallParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }
            return await Request<T>(path, Method.POST, parameters);
        }

        public virtual async Task<ApiResponse<T>> GetData<T>(string path, ApiCallParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }
            return await Request<T>(path, Method.GET, parameters);
        }

        /// <summary>
        /// Order of steps: check the client, add the auth header to the caller's Headers, copy
        /// query and other parameters, headers, file and JSON body onto the request, then execute
        /// and map the response.
        /// </summary>
        private async Task<ApiResponse<T>> Request<T>(string path, Method httpMethod, ApiCallParameters parameters)
        {
            if (client == null)
            {
                throw new ApiNotInitializedException($"{GetType().Name} api is not properly initialized");
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }


            RestRequest request = new RestRequest(path, httpMethod);

            // Send the authorization if needed
            if (parameters.RequiresAuthorization)
            {
                // check if i have a token on the parameters and use that
                // embeded access token will not be refreshed so requests will be limited to token expiration
                var accessToken = !string.IsNullOrEmpty(parameters.AccessToken) ? parameters.AccessToken : GetAutorizationToken();
                // The header is written into the caller's parameters object, so the object keeps
                // it after the call. An existing Authorization entry is never replaced, so a
                // reused parameters object keeps its first token.
                if (accessToken!=null)
                {
                    if (parameters.Headers == null)
                        parameters.Headers = new Dictionary<string, string>();

                    if (!parameters.Headers.ContainsKey("Authorization"))
                        parameters.Headers.Add($"Authorization", string.Format("Bearer " + accessToken));
                }
            }

            if (parameters.Parameters != null)
            {
                foreach (var p in parameters.Parameters)
                {
                    request.AddParameter(p);
                }
            }

            if (parameters.Headers != null)
            {
                foreach (var key in parameters.Headers.Keys)
                {
                    request.AddHeader(key, parameters.Headers[key]);
                }
            }

            // Item1 is the form field name and Item2 the local file path. The whole file is read
            // into memory, and the file name and MIME type come from the path. A read failure here
            // happens before the try block, so it reaches the caller as an exception.
            if (parameters.File.HasValue)
            {
                var fileData = parameters.File.Value;
                request.AddFileBytes(fileData.Item1, File.ReadAllBytes(fileData.Item2), Path.GetFileName(fileData.Item2), MimeMapping.GetMimeMapping(fileData.Item2));
            }

            // allow a body to ba added to a request even it's a get        
            if (parameters.Body != null)
                request.AddParameter("application/json; charset=utf-8", JsonConvert.SerializeObject(parameters.Body), ParameterType.RequestBody);


            // Any exception from executing or mapping the response is logged and prompts an
            // online-status refresh. It then becomes an error response with status NoContent and
            // the exception message.
            try
            {
                request.RequestFormat = DataFormat.Json;
                _logger.Info(() => $"Requesting: {httpMethod.ToString()} {request.Resource} from {client.BaseUrl} with TLS={System.Net.ServicePointManager.SecurityProtocol}");
                DateTime startTime = DateTime.Now;
                var response = await client.ExecuteAsync(request);
                _logger.Info(() => $"Response [{response.StatusCode}] in {DateTime.Now.Subtract(startTime)}. Uri: {response.ResponseUri}");
                _logger.Trace(() => $"Data: {response.Content}");
                return await GetResponseData<T>(response);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                Controllers.ApplicationController.Instance.RefreshOnlineStatus();
                return ApiResponse.Error<T>(ex);
            }
        }

        private async Task<ApiResponse<T>> GetResponseData<T>(IRestResponse response)
        {
            // A missing response object becomes an error reported as NoContent.
            if (response == null)
                return ApiResponse.Error<T>($"No response from the server! Please try again later.", HttpStatusCode.NoContent);

            ApiResponse<T> apiResponse;

            switch (response.StatusCode)
            {
                case HttpStatusCode.RequestTimeout:
                case HttpStatusCode.GatewayTimeout:
                    _logger.Error(() => $"The connection to the server timed out {response.StatusCode} : {response.ResponseUri}");
                    return ApiResponse.Error<T>($"The connection to the server timed out", response.StatusCode);
                case HttpStatusCode.Unauthorized:
                case HttpStatusCode.Forbidden:
                    // The login-needed hook is awaited before the error is returned.
                    await OnApiLoginNeeded();
                    return ApiResponse.Error<T>($"The request was rejected buy the server. do you need to login?", response.StatusCode);
                case HttpStatusCode.BadRequest:
                    // The BadRequest body is read as a loosely typed JSON object. Nested objects
                    // come back as ExpandoObject and arrays as lists.
                    IDictionary<string, object> responseObj = JsonConvert.DeserializeObject<ExpandoObject>(response.Content);
                    _logger.Error(() => $"Server returned a BadRequest StatusCode when requesting {response.ResponseUri}");

                    // Message priority: the lowercase key beats the capitalized one, the fallback
                    // "Bad Request" is applied next, and the first validation error's message
                    // overrides both. Example:
                    // {"message":"Invalid","validationErrors":[{"message":"Name required"}]}
                    // yields "Name required".
                    var msg = "";
                    if (responseObj.ContainsKey("Message")) msg = responseObj["Message"]?.ToString();
                    if (responseObj.ContainsKey("message")) msg = responseObj["message"]?.ToString();
                    if (string.IsNullOrEmpty(msg)) msg = "Bad Request";

                    object validationErrors = null;

                    if (responseObj.ContainsKey("validationErrors")) validationErrors = responseObj["validationErrors"];
                    else if (responseObj.ContainsKey("ValidationErrors")) validationErrors = responseObj["ValidationErrors"];

                    if (validationErrors != null)
                    {
                        var list = validationErrors as IList;
                        if (list != null && list.Count > 0)
                        {
                            // Assumes the first validation entry is a JSON object, which
                            // deserializes as an ExpandoObject and so works as a dictionary.
                            IDictionary<string, object> msgProperty = (IDictionary<string, object>)list[0];
                            if (msgProperty.ContainsKey("Message")) msg = msgProperty["Message"]?.ToString();
                            if (msgProperty.ContainsKey("message")) msg = msgProperty["message"]?.ToString();
                        }
                    }

                    // An error code from the body is passed on as ApiResponseCode; the lowercase
                    // key wins if both keys are present.
                    string code = null;
                    if (responseObj.ContainsKey("Code")) code = responseObj["Code"]?.ToString();
                    if (responseObj.ContainsKey("code")) code = responseObj["code"]?.ToString();

                    if (string.IsNullOrEmpty(code))
                        return ApiResponse.Error<T>(msg, response.StatusCode);

                    return ApiResponse.Error<T>(msg, response.StatusCode, code);

                // An empty, whitespace-only or JSON-null body still counts as success, with
                // default(T) data. If deserialization fails, the result is Ok false but keeps the
                // original success status code, for example 200.
                case HttpStatusCode.Continue:
                case HttpStatusCode.OK:
                case HttpStatusCode.Created:
                case HttpStatusCode.Accepted:
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(response.Content))
                        {
                            var data = JsonConvert.DeserializeObject<T>(response.Content);
                            if (data != null)
                                apiResponse = ApiResponse<T>.Success("Success", data);
                            else
                                apiResponse = ApiResponse<T>.Success("Success", default(T));
                        }
                        else
                        {
                            apiResponse = ApiResponse<T>.Success("Success", default(T));
                        }
                    }
                    catch (Exception ex)
                    {
                        apiResponse = ApiResponse.Error<T>(ex.Message, response.StatusCode);
                    }
                    break;
                // Every other status, including 204 NoContent, 404 and 500, becomes an error with
                // the status name in the message and prompts an online-status refresh.
                default:
                    _logger.Info(() => $"Unexpected StatusCode returned from server: {response.StatusCode}");
                    Controllers.ApplicationController.Instance.RefreshOnlineStatus();
                    apiResponse = ApiResponse.Error<T>($"Server returned: {response.StatusCode}", response.StatusCode);
                    break;
            }
            return apiResponse;
        }

    }

    /// <summary>
    /// Contract ApiBase fulfils, so plugins can hold APIs by interface and call them by verb or by
    /// method name.
    /// </summary>
    public interface IApi : IApplicationComponent
    {
        event ApiLoginNeededEventHandler ApiLoginNeeded;
        event ApiLoginEventHandler ApiLogin;

        bool Initialized { get; set; }

        void Init();

        Task<ApiResponse<T>> Call<T>(string method, params object[] parameters);

        Task<ApiResponse<T>> DeleteData<T>(string path, ApiCallParameters parameters);
        Task<ApiResponse<T>> PutData<T>(string path, ApiCallParameters parameters);
        Task<ApiResponse<T>> PostData<T>(string path, ApiCallParameters parameters);
        Task<ApiResponse<T>> GetData<T>(string path, ApiCallParameters parameters);
        /// <summary>
        /// This will be true if the application was able to get the server data from the discovery
        /// registration process
        /// </summary>
        bool DiscoveryOk { get; set; }
        /// <summary>
        /// User whose discovery data last set the base URL.
        /// </summary>
        string DiscoveryUser { get; set; }
        void RegisterDiscoveredBaseUrl(string baseUrl,string user);
        void RegisterDiscoveredBaseUrl(ApiDiscovery data,string user);
        void RegisterOverrideBaseUrl(string baseUrl);
    }
}
