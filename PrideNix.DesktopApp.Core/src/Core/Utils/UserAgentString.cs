using System.Reflection;

namespace PrideNix.DesktopApp.Core.Utils
{
    /// <summary>
    /// User-Agent headers the program sends: the api and realtime calls name the desktop
    /// assistant, the update checks name the application; both carry the running version.
    /// </summary>
    public static class UserAgentString
    {
        private static readonly string Version = (Assembly.GetEntryAssembly() ?? typeof(UserAgentString).Assembly).GetName().Version.ToString();

        public static readonly string QuareviaCommsAssistantUserAgent = $"PrideNix.DesktopApp.CommsAssistant/{Version}";

        public static readonly string LanveVioUserAgent = $"PrideNix.DesktopApp/{Version}";
    }
}
