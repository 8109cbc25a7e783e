/*
 * Marker attribute for methods, inherited by overrides; it carries no data.
 */
namespace PrideNix.DesktopApp.Core.Api
{
   using System;

   [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public class AuthorizationAttribute : Attribute
    {
        public AuthorizationAttribute()
        {
        }
    }
}
