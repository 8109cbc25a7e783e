/*
 * ApiBase throws this exception when a request is made before Init has created its RestClient.
 */
namespace PrideNix.DesktopApp.Core.Api
{
   using System;

   [System.Serializable]
   public class ApiNotInitializedException : Exception
   {
      public ApiNotInitializedException(string message) : base(message)
      {
      }

      public ApiNotInitializedException(string message, System.Exception innerException)
          : base(message, innerException)
      {
      }
   }
}
