/*
 * Delegate signatures for application events: general, login, notification and screen-change
 * events with their own argument types, plus a property change by name and online status as a
 * bool.
 */
using RestSharp;

namespace PrideNix.DesktopApp.Core.Controllers
{    
    public delegate void ApplicationEventHandler(object sender,ApplicationEventArgs args);
    public delegate void ApplicationLoginEventHandler(object sender, ApplicationLoginEventArgs args);
    public delegate void NotificationEventHandler(object sender,NotificationEventArgs args);
    public delegate void ChangeScreenEventHandler(object sender,ChangeScreenEventArgs args);
    public delegate void ApplicationPropertyChanged(object sender, string propertyname);
    public delegate void ApplicationOnlineStatusEventHandler(object sender, bool online);
}
