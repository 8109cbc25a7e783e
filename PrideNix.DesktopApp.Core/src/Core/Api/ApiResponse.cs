using System;
using System.Net;

namespace PrideNix.DesktopApp.Core.Api
{
    public class ApiResponse<T> : ApiResponse
    {
        /// <summary>
        /// Data returned from the server if there are any
        /// </summary>
        public T Data { get; set; }
    }

    /// <summary>
    /// Uniform result of every api call; Ok is false on every error path, including transport
    /// exceptions.
    /// </summary>
    public abstract class ApiResponse
    {
        /// <summary>
        /// The message returned from the server
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Indicates if the request was successful and has only success messages
        /// </summary>
        public bool Ok { get; set; }

        /// <summary>
        /// The http status code returned from the server
        /// </summary>
        public HttpStatusCode StatusCode { get; set; }

        /// <summary>
        /// If this property is blank the call is successfull if not the number means a error (look at api documentattion)
        /// </summary>
        public string ApiResponseCode { get; set; }

        public string AccessToken { get; set; }

        public static ApiResponse<T> Error<T>(string message, HttpStatusCode statusCode)
        {
            return new ApiResponse<T>()
            {
                Ok = false,
                Message = message,
                StatusCode = statusCode,
                Data = default
            };
        }

        public static ApiResponse<T> Error<T>(string message, HttpStatusCode statusCode,string apiResponseCode)
        {
            return new ApiResponse<T>()
            {
                Ok = false,
                Message = message,
                StatusCode = statusCode,
                Data = default,
                ApiResponseCode = apiResponseCode
            };
        }

        /// <summary>
        /// An exception becomes status NoContent, which callers can't tell apart from a server that
        /// returned nothing.
        /// </summary>
        public static ApiResponse<T> Error<T>(Exception ex)
        {
            return new ApiResponse<T>()
            {
                Ok = false,
                Message = ex.Message,
                StatusCode = HttpStatusCode.NoContent,
                Data = default
            };
        }

        /// <summary>
        /// StatusCode defaults to OK no matter which 2xx the server actually sent.
        /// </summary>
        public static ApiResponse<T> Success<T>(string message,T data,HttpStatusCode statusCode = HttpStatusCode.OK)
        {
            return new ApiResponse<T>() { Ok = true, Message = message, StatusCode = statusCode, Data= data };
        }
    }
}
