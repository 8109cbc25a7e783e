/*
 * Acts as the single application-wide controller. It lazily creates a PluginController and answers
 * every lookup for views, APIs, controllers and plugins by scanning the loaded plugins in order
 * and returning the first match. It runs the login flows (by UId, by stored credentials or by
 * given credentials) and keeps credentials in AppSettings encrypted with DPAPI. A successful login
 * sets the market and labels, marks which plugins are allowed, initializes plugins level by level,
 * applies API URL overrides and raises Login. Plugins must be loaded before any lookup returns
 * results. A two-minute tick replays notifications queued while the user was idle, and a 25-minute
 * timer refreshes the access token. Notifications appear through four corner notifiers or a
 * centered dialog, and positive ids are reported back through the realtime API.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Extensibility;
using PrideNix.DesktopApp.Core.Local;
using PrideNix.DesktopApp.Core.Logging;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Plugins;
using PrideNix.DesktopApp.Core.Plugins.Notifications;
using PrideNix.DesktopApp.Core.Utils;
using PrideNix.DesktopApp.Core.Views;
using PrideNix.DesktopApp.Core.Views.Notifications;
using PrideNix.DesktopApp.Views;
using MahApps.Metro.IconPacks;
using ToastNotifications;
using ToastNotifications.Core;
using ToastNotifications.Lifetime;
using ToastNotifications.Position;
using System.Timers;

namespace PrideNix.DesktopApp.Core.Controllers {
    /// <summary>
    /// Singleton: the constructor is protected, so code obtains the controller through Instance,
    /// and every lookup below goes through the one PluginController it owns.
    /// </summary>
    public class ApplicationController : ControllerBase {
        /// <summary>
        /// Returned unchanged by Title.
        /// </summary>
        private const string _appName = "Clinic Message Helper";
        private PluginController _pluginController;
        /// <summary>
        /// Guards the first creation of _instance in Instance.
        /// </summary>
        private static object _instanceLocker = new object();
        private static ApplicationController _instance;
        /// <summary>
        /// Guards the lazy creation of _pluginController in the PluginController getter.
        /// </summary>
        private object _pluginControllerLocker = new object();
        /// <summary>
        /// One notifier per screen corner. RebuildNotifiers disposes and replaces all four whenever
        /// the duration or the office changes, so toasts already on screen are cleared.
        /// </summary>
        private Notifier topLeftNotifier;
        private Notifier topRightNotifier;
        private Notifier bottomLeftNotifier;
        private Notifier bottomRightNotifier;
        /// <summary>
        /// Each timer is created once, by TryInitLoginTimer or TryInitTickTimer, and is then left
        /// running.
        /// </summary>
        private System.Timers.Timer LoginTimer;
        private System.Timers.Timer TickTimer;
        /// <summary>
        /// Set while AccessToken runs a login, so other callers of that getter wait instead of
        /// starting a second login.
        /// </summary>
        private bool requestingToken = false;
        /// <summary>
        /// Starts true, so a first check that finds the application online changes nothing and
        /// raises no event.
        /// </summary>
        private bool _onLine = true;
        /// <summary>
        /// System.Timers callbacks run on pool threads and can fire again while an earlier tick is
        /// still awaiting. This flag makes the later tick skip its work.
        /// </summary>
        private bool doingTick = false;
        /// <summary>
        /// Keeps token refreshes from overlapping when the login timer and the back-online path
        /// both call LoginTimerCallback.
        /// </summary>
        private bool refreshingConnection = false;
        /// <summary>
        /// The retrigger list is written by ShowNotification and drained by TryRetrigger from timer
        /// threads, so every access takes this lock.
        /// </summary>
        private object _notificationRetriggerListLocker = new object();
        private List<NotificationDescription> _notificationRetriggerList = new List<NotificationDescription>();

        /// <summary>
        /// Snapshot of the arguments of one ShowNotification call plus a due time. TryRetrigger
        /// replays it through the NotificationDescription overload of ShowNotification.
        /// </summary>
        public class NotificationDescription {
            /// <summary>
            /// Local time from DateTime.Now, set to three minutes after queuing and compared
            /// against DateTime.Now in TryRetrigger.
            /// </summary>
            public DateTime DueDate { get; set; }
            public int NotificationId { get; set; }
            public string Message { get; set; }
            public ToastNotificationType NotificationType { get; set; }
            public Color Foreground { get; set; }
            public Color Background { get; set; }
            public PackIconMaterialKind Icon { get; set; }
            public NotificationSettings Settings { get; set; }
        }

        /// <summary>
        /// Collects the views for a location from every plugin in plugin order, and rebuildViews is
        /// passed to each plugin. List.Sort is not stable, so views that compare equal have no
        /// guaranteed order after sorting.
        /// </summary>
        public List<ContentControl> GetViews(string UILocation, bool rebuildViews = false) {
            if(rebuildViews) _logger.Warn(() => $"Rebuilding views for {UILocation}. all previous views will be unacessible via GetView<T> and subject to GarbageCollection");
            var res = new List<ContentControl>();
            foreach(var plugin in PluginController.Plugins) {
                res.AddRange(plugin.GetViews(UILocation, rebuildViews));
            }
            // Views that implement IOrderedView come first, by position; the others follow them.
            res.Sort((obj1, obj2) => {
                if(obj1 is IOrderedView v1 && obj2 is IOrderedView v2) {
                    // Two ordered views compare by position difference: positions 2 and 5 give -3,
                    // so the view at 2 comes first.
                    return (v1.PreferedPosition - v2.PreferedPosition);
                }
                // When only obj1 is ordered the sum is -1 + 0 = -1, so obj1 goes first. When only
                // obj2 is ordered it is 0 + 1 = 1. When neither is ordered it is 0.
                return (obj1 is IOrderedView ? -1 : 0) + (obj2 is IOrderedView ? 1 : 0);
            });
            return res;
        }

        /// <summary>
        /// Returns the first non-null view found across the plugins in plugin order, or null when
        /// no plugin has a view of type T for the location.
        /// </summary>
        public T GetView<T>(string UILocation) where T : ContentControl {
            foreach(var plugin in PluginController.Plugins) {
                var res = plugin.GetView<T>(UILocation);
                if(res != null) return res;
            }
            return null;
        }

        /// <summary>
        /// Like GetView: the first plugin that returns an API of type T wins. Null means no loaded
        /// plugin provides it.
        /// </summary>
        public T GetApi<T>() where T : class, IApi {
            foreach(var plugin in PluginController.Plugins) {
                var res = plugin.GetApi<T>();
                if(res != null) return res;
            }
            return null;
        }

        /// <summary>
        /// Picks the realtime API from the session. A non-empty SignalRCoreToken selects
        /// AmRealtimeApiCore, and anything else selects AmRealtimeApi. A connected instance of the
        /// API that was not chosen is disconnected first, so only one realtime socket stays open.
        /// The result is null when the chosen API is not registered.
        /// </summary>
        public IAmRealtimeApi GetRealTimeApi() {
            if(!string.IsNullOrEmpty(ConnectionData?.Token?.SignalRCoreToken)) {
                var legacyApi = this.GetApi<AmRealtimeApi>();
                if(legacyApi != null) {
                    if(legacyApi.RealTimeApiConnected) {
                        _logger.Info("Disconnecting RT Legacy API");
                        legacyApi.Disconnect();
                    }
                }
                return this.GetApi<AmRealtimeApiCore>();
            }
            var coreApi = this.GetApi<AmRealtimeApiCore>();
            if(coreApi != null) {
                if(coreApi.RealTimeApiConnected) {
                    _logger.Info("Disconnecting RT Core API");
                    coreApi.Disconnect();
                }
            }
            return this.GetApi<AmRealtimeApi>();
        }

        /// <summary>
        /// Named lookup in plugin order. For a value type T the null test always passes, so the
        /// answer of the first plugin is returned as it is.
        /// </summary>
        public T GetApiAs<T>(string name) {
            foreach(var plugin in PluginController.Plugins) {
                var res = plugin.GetApiAs<T>(name);
                if(res != null) return res;
            }
            return default(T);
        }

        /// <summary>
        /// First plugin to return a controller of type T wins, or null when none does.
        /// </summary>
        public T GetController<T>() where T : class, IController {
            foreach(var plugin in PluginController.Plugins) {
                var res = plugin.GetController<T>();
                if(res != null) return res;
            }
            return null;
        }

        public T GetControllerAs<T>(string name) {
            foreach(var plugin in PluginController.Plugins) {
                var res = plugin.GetControllerAs<T>(name);
                if(res != null) return res;
            }
            return default(T);
        }

        /// <summary>
        /// Lazy iterator: plugins are scanned again every time the sequence is enumerated, and a
        /// plugin that returns null adds nothing.
        /// </summary>
        public IEnumerable<IController> GetControllers() {
            foreach(var plugin in PluginController.Plugins) {
                var res = plugin.GetControllers();
                if(res != null) {
                    foreach(var item in res) {
                        yield return item;
                    }
                }
            }
            yield break;
        }

        /// <summary>
        /// Flattens the APIs of all plugins in plugin order. Like GetControllers, it re-reads the
        /// plugins on each enumeration.
        /// </summary>
        public IEnumerable<IApi> GetApis() {
            foreach(var plugin in PluginController.Plugins) {
                var res = plugin.GetApis();
                if(res != null) {
                    foreach(var item in res) {
                        yield return item;
                    }
                }
            }
            yield break;
        }

        /// <summary>
        /// Matches on the simple runtime type name, ignoring case with invariant culture, so
        /// "amdesktopappapi" matches AmDesktopAppApi. OverrideApiBaseUrl uses it to find the
        /// targets of an override.
        /// </summary>
        public IEnumerable<IApi> GetApis(string name) {
            foreach(var plugin in PluginController.Plugins) {
                var res = plugin.GetApis();
                if(res != null) {
                    foreach(var item in res) {
                        if(string.Equals(item.GetType().Name, name, StringComparison.InvariantCultureIgnoreCase)) {
                            yield return item;
                        }
                    }
                }
            }
            yield break;
        }

        /// <summary>
        /// Needs an exact runtime type match, so a plugin whose class derives from T is not
        /// returned.
        /// </summary>
        public T GetPlugin<T>() where T : class, IPlugin {
            foreach(var plugin in PluginController.Plugins) {
                if(plugin.GetType() == typeof(T)) return plugin as T;
            }
            return null;
        }

        /// <summary>
        /// True only when the plugin is loaded and CheckAllowedPlugins has marked it Available.
        /// </summary>
        public bool IsPluginAvailable<T>() where T : class, IPlugin {
            var p = GetPlugin<T>();
            return (p != null && p.Available);
        }
        /// <summary>
        /// Finds the plugin by the Name of its ExportPlugin attribute, ignoring case. The first
        /// match decides, and it counts only when both Available and Active are set. An unknown
        /// name gives false.
        /// </summary>
        public bool IsPluginAvailable(string pluginName) {
            foreach(var plugin in PluginController.Plugins) {
                var attrib = (ExportPlugin)plugin.GetType().GetCustomAttribute(typeof(ExportPlugin));
                if(attrib != null && string.Equals(attrib.Name, pluginName, StringComparison.InvariantCultureIgnoreCase)) {
                    return plugin.Available && plugin.Active;
                }
            }
            return false;
        }

        public I GetPluginAs<I>(string pluginName) where I : IPluginInterface {
            foreach(var plugin in PluginController.Plugins) {
                var attrib = (ExportPlugin)plugin.GetType().GetCustomAttribute(typeof(ExportPlugin));
                if(attrib != null && string.Equals(attrib.Name, pluginName, StringComparison.InvariantCultureIgnoreCase)) {
                    return plugin.As<I>(false);
                }
            }
            return default(I);
        }

        public PluginController PluginController {
            get {
                // Double-checked creation: the outer test skips the lock once the controller
                // exists, and the inner test stops two threads that both passed the outer test
                // from creating two controllers.
                if(_pluginController == null) {
                    lock(_pluginControllerLocker) {
                        if(_pluginController == null) {
                            _pluginController = new PluginController();
                        }
                    }
                }
                return _pluginController;
            }
        }

        /// <summary>
        /// Session returned by the login and refresh calls. Logout sets it to null, and many
        /// members read it through null-conditional chains.
        /// </summary>
        public Models.ConnectionData ConnectionData {
            get; set;
        }

        /// <summary>
        /// Returns the current access token, logging in on demand when there is none. The getter
        /// blocks its calling thread, first while another caller's login runs (polling every 600
        /// ms) and then for its own login. The result can still be null when login fails or no
        /// credentials are stored.
        /// </summary>
        public string AccessToken {
            get {
                var token = this.ConnectionData?.Token?.AccessToken;
                if(token == null) {
                    try {
                        // Polls the flag rather than waiting on a signal, so a waiting caller
                        // notices the end of the other login up to 600 ms late.
                        while(requestingToken) {
                            AsyncHelper.RunSync(() => {
                                return System.Threading.Tasks.Task.Delay(600);
                            });
                        }
                        // A caller that waited logs in only when the login it waited for left
                        // no session.
                        if(this.ConnectionData?.Token?.AccessToken == null) {
                            // Set before the login starts so that concurrent readers of this
                            // getter take the wait loop above.
                            requestingToken = true;
                            var result = AsyncHelper.RunSync(() => {
                                return this.LoginAsync();
                            });
                            if(!result) {
                                //Login attemp failed we asume that we need authentication
                                this.FireApplicationEvent(this, new ApplicationEventArgs("ShowLogin"));
                            }
                        }
                    }finally {
                        // Cleared in finally so an exception from LoginAsync does not leave later
                        // callers spinning in the wait loop.
                        requestingToken = false;
                    }
                }
                return this.ConnectionData?.Token?.AccessToken;
            }
        }

        public static ApplicationController Instance {
            get {
                // Same double-checked pattern as the PluginController getter, on the static lock.
                if(_instance == null) {
                    lock(_instanceLocker) {
                        if(_instance == null) {
                            _instance = new ApplicationController();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Builds the four notifiers up front. This reads NotificationDuration from AppSettings
        /// while the singleton is created.
        /// </summary>
        protected ApplicationController() {
            RebuildNotifiers();
        }

        /// <summary>
        /// Replaces all four corner notifiers. Each old notifier is cleared and disposed in its own
        /// try, so one failing disposal does not stop the others. Each new notifier shows toasts
        /// 350 wide, keeps each for NotificationDuration seconds and holds at most 15 at once.
        /// </summary>
        public void RebuildNotifiers() {
            try {
                this.bottomRightNotifier?.ClearMessages();
                this.bottomRightNotifier?.Dispose();
                this.bottomRightNotifier = null;
            } catch(Exception) {
            }
            try {
                this.bottomLeftNotifier?.ClearMessages();
                this.bottomLeftNotifier?.Dispose();
                this.bottomLeftNotifier = null;
            } catch(Exception) {
            }
            try {
                this.topRightNotifier?.ClearMessages();
                this.topRightNotifier?.Dispose();
                this.topRightNotifier = null;
            } catch(Exception) {
            }
            try {
                this.topLeftNotifier?.ClearMessages();
                this.topLeftNotifier?.Dispose();
                this.topLeftNotifier = null;
            } catch(Exception) {
            }
            // The bottom corners sit 20 in and 45 up from the screen edge. The top corners further
            // down use 10 and 10.
            this.bottomRightNotifier = new Notifier(cfg => {
                cfg.DisplayOptions.Width = 350f;
                cfg.LifetimeSupervisor = new TimeAndCountBasedLifetimeSupervisor(
                TimeSpan.FromSeconds(NotificationDuration), MaximumNotificationCount.FromCount(15));
                cfg.PositionProvider = new PrimaryScreenPositionProvider(
                    corner: Corner.BottomRight,
                    offsetX: 20f,
                    offsetY: 45f);
            });
            this.bottomLeftNotifier = new Notifier(cfg => {
                cfg.DisplayOptions.Width = 350f;
                cfg.LifetimeSupervisor = new TimeAndCountBasedLifetimeSupervisor(
                TimeSpan.FromSeconds(NotificationDuration), MaximumNotificationCount.FromCount(15));
                cfg.PositionProvider = new PrimaryScreenPositionProvider(
                    corner: Corner.BottomLeft,
                    offsetX: 20f,
                    offsetY: 45f);
            });
            this.topRightNotifier = new Notifier(cfg => {
                cfg.DisplayOptions.Width = 350f;
                cfg.LifetimeSupervisor = new TimeAndCountBasedLifetimeSupervisor(
                TimeSpan.FromSeconds(NotificationDuration), MaximumNotificationCount.FromCount(15));
                cfg.PositionProvider = new PrimaryScreenPositionProvider(
                    corner: Corner.TopRight,
                    offsetX: 10f,
                    offsetY: 10f);
            });
            this.topLeftNotifier = new Notifier(cfg => {
                cfg.DisplayOptions.Width = 350f;
                cfg.LifetimeSupervisor = new TimeAndCountBasedLifetimeSupervisor(
                TimeSpan.FromSeconds(NotificationDuration), MaximumNotificationCount.FromCount(15));
                cfg.PositionProvider = new PrimaryScreenPositionProvider(
                    corner: Corner.TopLeft,
                    offsetX: 10f,
                    offsetY: 10f);
            });
        }

        /// <summary>
        /// Full start-up pass. Plugins get Init with the given level. Every API gets the discovered
        /// base URL when discovery data exists and is initialized once. Stored credentials are then
        /// tried, with the result ignored. Other controllers are initialized, initialized plugins
        /// become Ready, and one ApplicationTick is fired.
        /// </summary>
        public async System.Threading.Tasks.Task InitAsync(int initLevel = -1) {
            foreach(var p in PluginController.Plugins) {
                p.Init(initLevel);
            }
            foreach(var api in GetApis()) {
                if(DiscoveryData != null) {
                    // APIs receive their discovered base URL before Init and before the login
                    // below, which talks to them.
                    api.RegisterDiscoveredBaseUrl(DiscoveryData, Username);
                }
                if(!api.Initialized) {
                    api.Init();
                }
            }
            await this.LoginAsync();
            foreach(var controller in GetControllers()) {
                // Skips this controller so its own Init is not re-entered from the initialization
                // pass.
                if(controller != this && !controller.Initialized) {
                    controller.Init();
                }
            }
            foreach(var plugin in PluginController.Plugins) {
                if(plugin.Initialized && !plugin.Ready) plugin.Ready = true;
            }
            FireApplicationEvent(this, new ApplicationEventArgs("ApplicationTick"));
        }

        /// <summary>
        /// Pushes DiscoveryData to every API again. When DiscoveryData is null no API is touched.
        /// </summary>
        public void RegisterNewDiscoveryBaseUrl() {
            foreach(var api in GetApis()) {
                if(DiscoveryData != null) {
                    api.RegisterDiscoveredBaseUrl(DiscoveryData, Username);
                }
            }
        }

        /// <summary>
        /// Repeats the InitAsync pass once per distinct InitLevel of the plugins not yet
        /// initialized, in ascending order. Levels 0, 2, 2 and 5 give passes for 0, 2 and 5.
        /// OrderBy buffers the whole set when the loop starts, so the levels are fixed before the
        /// first pass.
        /// </summary>
        private void TryInitAll() {
            var allLevels = PluginController.Plugins.Where(plugin => !plugin.Initialized).OrderBy(plugin => plugin.InitLevel).Select(plugin => plugin.InitLevel).Distinct();
            foreach(var initLevel in allLevels) {
                foreach(var p in PluginController.Plugins) {
                    // Every plugin receives Init for every level. What a plugin does with a level
                    // other than its own is up to the plugin.
                    p.Init(initLevel);
                }
                foreach(var api in GetApis()) {
                    if(DiscoveryData != null) {
                        api.RegisterDiscoveredBaseUrl(DiscoveryData, Username);
                    }
                    if(!api.Initialized) {
                        api.Init();
                    }
                }
                foreach(var controller in GetControllers()) {
                    if(controller != this && !controller.Initialized) {
                        controller.Init();
                    }
                }
                foreach(var plugin in PluginController.Plugins) {
                    if(plugin.Initialized && !plugin.Ready) plugin.Ready = true;
                }
            }
        }

        /// <summary>
        /// Sets Available on every plugin. It becomes true only when the plugin has an ExportPlugin
        /// attribute and the session allows that name. With no ConnectionData every plugin becomes
        /// unavailable.
        /// </summary>
        public void CheckAllowedPlugins() {
            foreach(var p in PluginController.Plugins) {
                var attribute = (ExportPlugin)p.GetType().GetCustomAttribute(typeof(ExportPlugin));
                bool allowed = false;
                if(attribute != null) {
                    if(this.ConnectionData?.IsPluginAllowed(attribute.Name) ?? false) {
                        allowed = true;
                    }
                }
                p.Available = allowed;
            }
        }

        public void Init() {
            base.Init();
        }

        /// <summary>
        /// Plugins must be loaded before any lookup in this class returns results. Loading also
        /// starts the two-minute tick.
        /// </summary>
        public virtual void LoadPlugins() {
            this.PluginController.LoadPlugins();
            this.TryInitTickTimer();
        }

        public void TryInitTickTimer() {
            if(TickTimer == null) {
                // Interval of 2 minutes, or 120,000 ms. System.Timers.Timer repeats by default,
                // and each tick runs on a pool thread.
                TickTimer = new System.Timers.Timer(TimeSpan.FromMinutes(2).TotalMilliseconds);
                TickTimer.Elapsed += async (sender, e) => await TickTimerCallback();
                TickTimer.Start();
            }
        }
        public void TryInitLoginTimer() {
            if(LoginTimer == null) {
                // Interval of 25 minutes, or 1,500,000 ms. It is started by the first successful
                // login and is not restarted by later ones.
                LoginTimer = new System.Timers.Timer(TimeSpan.FromMinutes(25).TotalMilliseconds);
                LoginTimer.Elapsed += async (sender, e) => await this.LoginTimerCallback();
                LoginTimer.Start();
            }
        }

        public event ApplicationPropertyChanged ApplicationPropertyChanged;
        protected void OnApplicationPropertyChanged(string property) {
            this.ApplicationPropertyChanged?.Invoke(this, property);
        }

        public event ApplicationOnlineStatusEventHandler OnlineStatus;
        protected void OnOnLineStatus(bool online) {
            this.OnlineStatus?.Invoke(this, online);
        }

        public event ApplicationLoginEventHandler Login;
        /// <summary>
        /// Subscribers of Login run first, and then every plugin gets AppLogin in plugin order.
        /// </summary>
        protected void OnApplicationLogin(object sender, string username, int? account) {
            this.Login?.Invoke(sender, new ApplicationLoginEventArgs(username, account));
            foreach(var plugin in PluginController.Plugins) {
                plugin.AppLogin();
            }
        }

        public event ChangeScreenEventHandler ChangeScreen;
        public void FireChangeScreenEvent(object sender, string screen) {
            this.ChangeScreen?.Invoke(sender, new ChangeScreenEventArgs(screen));
        }

        public event ApplicationEventHandler ApplicationEvent;
        protected virtual void OnApplicationEvent(object sender, ApplicationEventArgs args) {
            // Handlers run in subscription order and stop as soon as one marks the args Handled.
            // The filter attribute on each handler method decides which event names it sees. With
            // no handler subscribed nothing runs.
            foreach(var item in ApplicationEvent?.GetInvocationList() ?? Array.Empty<Delegate>()) {
                if(args.Handled) break;
                if(ApplicationEventFilterAttribute.CheckFilter(item.Method, args.EventName)) {
                    ((ApplicationEventHandler)item).Invoke(sender, args);
                }
            }
        }

        public void FireApplicationEvent(object sender, ApplicationEventArgs args) {
            this.OnApplicationEvent(sender, args);
        }
        /// <summary>
        /// Generic args take the same dispatch path, with the same filtering and Handled rules.
        /// </summary>
        public void FireApplicationEvent<T>(object sender, ApplicationEventArgs<T> args) {
            this.OnApplicationEvent(sender, args);
        }

        public event NotificationEventHandler NotificationEvent;
        /// <summary>
        /// Handlers run only when the notification has no location, no office is set, or the
        /// location equals the office id. With office 7, a notification for location 7 or for no
        /// location is dispatched, and one for location 9 is dropped. Inside that, the Handled stop
        /// and the per-handler filter work as for application events.
        /// </summary>
        protected virtual void OnNotificationEvent(object sender, NotificationEventArgs args) {
            if(NotificationEvent != null && (args.Notification.LocationId == null || this.Office?.Id == null || args.Notification.LocationId == this.Office.Id)) {
                foreach(var item in NotificationEvent.GetInvocationList()) {
                    if(args.Handled) break;
                    if(NotificationEventFilterAttribute.CheckFilter(item.Method, args.Notification)) {
                        ((NotificationEventHandler)item).Invoke(sender, args);
                    }
                }
            }
        }

        public void FireNotificationEvent(object sender, NotificationEventArgs args) {
            this.OnNotificationEvent(sender, args);
        }

        public string Title {
            get {
                return _appName;
            }
        }

        /// <summary>
        /// The default of true is registered on every read, before the stored value is fetched.
        /// </summary>
        public bool EnableMinimizeToTray {
            get {
                AppSettings.Instance.AddDefaultSetting<bool>("EnableMinimizeToTray", true);
                return AppSettings.Instance.GetSetting<bool>("EnableMinimizeToTray");
            }
            set {
                AppSettings.Instance.SaveSetting("EnableMinimizeToTray", value);
                // The setter changes the taskbar button only while the main window is minimized.
                // Otherwise the saved value takes effect later.
                if(MainWindow != null && MainWindow.WindowState == WindowState.Minimized) {
                    MainWindow.ShowInTaskbar = value;
                }
            }
        }

        public bool EnableTrace {
            get {
                // Defaults to false. The setter saves the value and switches trace logging for all
                // rules at once.
                AppSettings.Instance.AddDefaultSetting<bool>("EnableTrace", false);
                return AppSettings.Instance.GetSetting<bool>("EnableTrace");
            }
            set {
                AppSettings.Instance.SaveSetting("EnableTrace", value);
                Logger.EnableTraceForAllRules(value);
            }
        }

        public string MachineName {
            get {
                // Defaults to the Windows machine name. Setting null, empty or whitespace stores
                // that default again.
                AppSettings.Instance.AddDefaultSetting<string>("MachineName", Environment.MachineName);
                return AppSettings.Instance.GetSetting<string>("MachineName");
            }
            set {
                if(string.IsNullOrWhiteSpace(value)) {
                    AppSettings.Instance.SaveSetting("MachineName", Environment.MachineName);
                } else {
                    AppSettings.Instance.SaveSetting("MachineName", value);
                }
            }
        }

        /// <summary>
        /// Toast lifetime in seconds, 10 by default. Changing it from 10 to 15 rebuilds the
        /// notifiers and clears the toasts on screen, while setting 10 again leaves them alone.
        /// </summary>
        public int NotificationDuration {
            get {
                AppSettings.Instance.AddDefaultSetting<int>("NotificationDuration", 10);
                return AppSettings.Instance.GetSetting<int>("NotificationDuration");
            }
            set {
                var old = AppSettings.Instance.GetSetting<int>("NotificationDuration");
                AppSettings.Instance.SaveSetting("NotificationDuration", value);
                if(old != value) {
                    RebuildNotifiers();
                }
            }
        }

        /// <summary>
        /// No default is registered, so the value is whatever AppSettings returns for a missing
        /// key. OnNotificationEvent filters by it, and a change by Office's != rebuilds the
        /// notifiers.
        /// </summary>
        public Models.Office Office {
            get {
                return AppSettings.Instance.GetSetting<Models.Office>("Office");
            }
            set {
                var old = AppSettings.Instance.GetSetting<Models.Office>("Office");
                AppSettings.Instance.SaveSetting("Office", value);
                if(old != value) {
                    RebuildNotifiers();
                }
            }
        }

        public string Market {
            get {
                // The default is the machine name. Logins overwrite it with the account market,
                // and every set raises a "Market" change, even for the same value.
                AppSettings.Instance.AddDefaultSetting<string>("Market", Environment.MachineName);
                return AppSettings.Instance.GetSetting<string>("Market");
            }
            set {
                AppSettings.Instance.SaveSetting("Market", value);
                this.OnApplicationPropertyChanged("Market");
            }
        }

        public IDictionary<string, object> Labels {
            get {
                // Defaults to an empty ExpandoObject, which implements IDictionary<string,
                // object>.
                AppSettings.Instance.AddDefaultSetting<IDictionary<string, object>>("Labels", new System.Dynamic.ExpandoObject());
                return AppSettings.Instance.GetSetting<IDictionary<string, object>>("Labels");
            }
            set {
                // TreatLabels changes the given dictionary in place before it is saved, so the
                // caller's own dictionary also gains the entry.
                TreatLabels(value);
                AppSettings.Instance.SaveSetting("Labels", value);
                this.OnApplicationPropertyChanged("Labels");
            }
        }

        /// <summary>
        /// Makes sure a "reminders" label exists without touching one the server sent. Only the
        /// exact, case-sensitive market "VET" gets "Reminders". "DENTAL", any other market and a
        /// missing session all get "Recalls".
        /// </summary>
        private void TreatLabels(IDictionary<string, object> dict) {
            if(!dict.ContainsKey("reminders")) {
                if(this.ConnectionData?.Account?.Market == "VET") {
                    dict["reminders"] = "Reminders";
                } else if(this.ConnectionData?.Account?.Market == "DENTAL") {
                    dict["reminders"] = "Recalls";
                } else dict["reminders"] = "Recalls";
            }
        }
        /// <summary>
        /// Only a real change stores the value and runs OnlineStatusChanged, so repeated equal
        /// checks raise nothing.
        /// </summary>
        public bool Online {
            get { return _onLine; }
            set {
                if(_onLine != value) {
                    _onLine = value;
                    OnlineStatusChanged(value);
                }
            }
        }

        /// <summary>
        /// Starts the check on a pool thread and returns at once. The catch covers only starting
        /// the task, and Online changes later when the check completes.
        /// </summary>
        public void RefreshOnlineStatus() {
            try {
                System.Threading.Tasks.Task.Run(() => {
                    this.Online = this.GetPlugin<CorePlugin>().CheckOnlineStatus();
                });
            } catch {
            }
        }

        /// <summary>
        /// Returns only the host part of the provider-services API URI, without scheme, port or
        /// path.
        /// </summary>
        public string GetServerHostName() {
            var api = this.GetApi<AmProviderServicesApi>();
            return new Uri(api.Uri).Host;
        }

        /// <summary>
        /// Base URL used with UId logins. It is stored in plain form, unlike the values below, and
        /// Logout leaves it in place.
        /// </summary>
        public string UIdBaseUrl {
            get {
                return AppSettings.Instance.GetSetting<string>("UIdBaseUrl");
            }
            private set {
                AppSettings.Instance.SaveSetting("UIdBaseUrl", value);
            }
        }

        /// <summary>
        /// UId, Username and Password are saved encrypted and read back decrypted. A missing or
        /// undecryptable value reads as an empty string, so the IsNullOrEmpty checks in the login
        /// paths treat it as absent.
        /// </summary>
        public string UId {
            get {
                return DecryptUserValue(AppSettings.Instance.GetSetting<string>("UId"));
            }
            private set {
                AppSettings.Instance.SaveSetting("UId", EncryptUserValue(value));
            }
        }
        public string Username {
            get {
                return DecryptUserValue(AppSettings.Instance.GetSetting<string>("UserName"));
            }
            private set {
                AppSettings.Instance.SaveSetting("UserName", EncryptUserValue(value));
            }
        }
        public string Password {
            get {
                return DecryptUserValue(AppSettings.Instance.GetSetting<string>("Password"));
            }
            private set {
                AppSettings.Instance.SaveSetting("Password", EncryptUserValue(value));
            }
        }

        /// <summary>
        /// Null is encrypted as an empty string, so Logout setting null later reads back as "".
        /// DataProtectionScope.CurrentUser means only the same Windows user account can decrypt the
        /// value.
        /// </summary>
        private static string EncryptUserValue(string value) {
            return System.Convert.ToBase64String(System.Security.Cryptography.ProtectedData.Protect(System.Text.Encoding.UTF8.GetBytes(value ?? ""), null, System.Security.Cryptography.DataProtectionScope.CurrentUser));
        }
        /// <summary>
        /// Any failure gives "": a null setting (FromBase64String throws), text that is not base64,
        /// or data protected by another user or machine.
        /// </summary>
        private static string DecryptUserValue(string encryptedValue) {
            try {
                var bytes = System.Security.Cryptography.ProtectedData.Unprotect(System.Convert.FromBase64String(encryptedValue), null, System.Security.Cryptography.DataProtectionScope.CurrentUser);
                return System.Text.Encoding.UTF8.GetString(bytes);
            }catch(Exception) {
                return "";
            }
        }

        public ApiDiscovery DiscoveryData { get; set; }

        private static Logger _logger = new Logger(typeof(ApplicationController));


        /// <summary>
        /// Replays due idle notifications first and then fires ApplicationTick. An error from the
        /// replay is logged and the tick event still fires. The flag is cleared in finally, so an
        /// exception does not block later ticks.
        /// </summary>
        private async System.Threading.Tasks.Task TickTimerCallback() {
            if(!this.doingTick) {
                this.doingTick = true;
                _logger.Debug(() => { return "Application Tick"; });
                _logger.Info(() => { return "Fire Application Tick Event"; });
                try {
                    await TryRetrigger();
                } catch(Exception ex) {
                    _logger.Error(ex);
                }
                try {
                    this.FireApplicationEvent(this, new ApplicationEventArgs("ApplicationTick"));
                } catch(Exception ex) {
                    _logger.Error(ex);
                } finally {
                    this.doingTick = false;
                }
            }
        }

        /// <summary>
        /// Raises OnlineStatus first. On a return to online, a token refresh is started without
        /// being awaited, so the realtime reconnect below runs alongside it. The reconnect happens
        /// only when the chosen realtime API exists and is not connected.
        /// </summary>
        private void OnlineStatusChanged(bool onlineStatus) {
            this.OnOnLineStatus(onlineStatus);
            if(onlineStatus) {
                _logger.Info("Application Is Back Online. doing a connection refresh and reconnecting to the realtime api");
                this.LoginTimerCallback();
                var api = this.GetRealTimeApi();
                if(api != null && !api.RealTimeApiConnected) {
                    api.InitSocketConnection();
                }
            } else {
                _logger.Warn("Application is offline");
            }
        }

        /// <summary>
        /// Starts a new online check and then reads Online, which still holds the result of the
        /// previous check because RefreshOnlineStatus finishes later. When that says online, the
        /// token is refreshed. A failed refresh, including one with no session token, raises
        /// ShowLogin, and errors are only logged.
        /// </summary>
        private async System.Threading.Tasks.Task LoginTimerCallback() {
            if(!this.refreshingConnection) {
                RefreshOnlineStatus();
                if(Online) {
                    this.refreshingConnection = true;
                    try {
                        _logger.Debug(() => { return "Access Token timer fired, trying to refresh."; });
                        if(!await this.RefreshConnectionAsync()) {
                            _logger.Info(() => { return "Refresh failed asking the user to login again."; });
                            this.FireApplicationEvent(this, new ApplicationEventArgs("ShowLogin"));
                        }
                    }catch(Exception ex) {
                        _logger.Error(ex);
                    } finally {
                        this.refreshingConnection = false;
                    }
                }
            }
        }

        /// <summary>
        /// Asks provider services which server handles apiUser. Success needs an Ok response,
        /// Success in the data, at least one server and a non-blank BaseUrl on the first server.
        /// Only that first server is used and registered on every API. Any other outcome returns
        /// null.
        /// </summary>
        public async System.Threading.Tasks.Task<ApiDiscovery> DiscoverApis(string apiUser) {
            var api = this.GetApi<AmProviderServicesApi>();
            var response = await api.GetBaseApiUrl(apiUser);
            if(response.Ok && response.Data.Success) {
                if(response.Data.Servers.Count > 0) {
                    if(!string.IsNullOrWhiteSpace(response.Data.Servers[0].BaseUrl)) {
                        foreach(var a in GetApis()) {
                            a.RegisterDiscoveredBaseUrl(response.Data.Servers[0].BaseUrl, apiUser);
                        }
                        return response.Data;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Completes a login from session data obtained elsewhere. It is async void, so callers
        /// cannot await it and its exceptions do not return to them. Unlike the other login paths
        /// it stores no credentials and applies no API URL overrides.
        /// </summary>
        public async void FinishLoginWithConnectionData(ConnectionData data) {
            var ps = this.GetApi<AmProviderServicesApi>();
            this.ConnectionData = data;
            this.TryInitLoginTimer();
            // Account must be present in the data, or this line throws.
            this.Market = ConnectionData.Account.Market;
            var plabels = await ps.GetLabels();
            if(plabels.StatusCode == System.Net.HttpStatusCode.OK) {
                this.Labels = plabels.Data;
            }
            // Availability is settled before TryInitAll so plugins start knowing whether they are
            // allowed, and Login is raised only after initialization.
            this.CheckAllowedPlugins();
            this.TryInitAll();
            this.OnApplicationLogin(this, this.Username, this.ConnectionData?.Account?.AccountNumber);
        }

        /// <summary>
        /// Logs in by UId, falling back to the stored UId and base URL when the arguments are
        /// empty. It returns false without any request when there is no UId or a token already
        /// exists.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> LoginByUIdAsync(string _uId = null, string _baseUrl = null) {
            _uId = String.IsNullOrEmpty(_uId) ? this.UId : _uId;
            _baseUrl = String.IsNullOrEmpty(_baseUrl) ? UIdBaseUrl : _baseUrl;
            if(!String.IsNullOrEmpty(_uId)) {
                if(this.ConnectionData?.Token?.AccessToken == null) {
                    _logger.Info(() => { return "Login in to AM apis with stored credentials (UID)"; });
                    // The discovery data is rebuilt as one server with _baseUrl when none exists
                    // or it belongs to another user. Data for user "a" is replaced for "b" only
                    // when a base URL is known, and is otherwise kept as it is.
                    if(this.DiscoveryData == null || DiscoveryData.ApiUser != _uId) {
                        //Overides BaseUrl if it's jet to be set
                        if(!string.IsNullOrEmpty(_baseUrl)) {
                            this.DiscoveryData = new ApiDiscovery() {ApiUser = _uId, Servers = new[] {
                                    new ApiDiscoveryServer(){BaseUrl = _baseUrl}
                                }.ToList()
                            };
                        }
                    }
                    var prs = this.GetApi<AmProviderServicesApi>();
                    var api = this.GetApi<AmDesktopAppApi>();
                    // With DiscoveryData still null this registers nothing, and the APIs keep
                    // their current base URLs.
                    this.RegisterNewDiscoveryBaseUrl();
                    var data = await api.MakeConnectionByUIdAsync(_uId);
                    if(data.Ok) {
                        this.ConnectionData = data.Data;
                        this.TryInitLoginTimer();
                        // UId, base URL and the username from the session are saved only after a
                        // successful connection.
                        this.UId = _uId;
                        this.UIdBaseUrl = _baseUrl;
                        this.Username = this.ConnectionData.User.Username;
                        this.Market = ConnectionData.Account.Market;
                        var plabels = await prs.GetLabels();
                        if(plabels.StatusCode == System.Net.HttpStatusCode.OK) {
                            this.Labels = plabels.Data;
                        }
                        this.CheckAllowedPlugins();
                        this.TryInitAll();
                        // Overrides run after TryInitAll, whose passes register discovered base
                        // URLs again, so the override calls come last.
                        this.ConnectionData.OverrideApiUrlList?.ForEach(OverrideApiBaseUrl);
                        this.OnApplicationLogin(this, this.Username, this.ConnectionData?.Account?.AccountNumber);
                    }
                    return data.Ok;
                }
            }
            return false;
        }

        /// <summary>
        /// Login with whatever is stored, where a stored UId takes precedence over username and
        /// password. It returns false when nothing is stored and also when a token already exists.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> LoginAsync() {
            var prs = this.GetApi<AmProviderServicesApi>();
            var api = this.GetApi<AmDesktopAppApi>();
            if(!string.IsNullOrEmpty(this.UId)) {
                return await LoginByUIdAsync(this.UId);
            }
            if(!string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password)) {
                if(this.ConnectionData?.Token?.AccessToken == null) {
                    _logger.Info(() => { return "Login in to AM apis with stored credentials"; });
                    if(this.DiscoveryData == null || DiscoveryData.ApiUser != Username) {
                        // DiscoverApis may return null. The connection attempt still goes ahead
                        // with the base URLs the APIs already hold.
                        this.DiscoveryData = await this.DiscoverApis(Username);
                    }
                    var data = await api.MakeConnectionAsync(Username, Password);
                    if(data.Ok) {
                        this.ConnectionData = data.Data;
                        this.TryInitLoginTimer();
                        this.Market = ConnectionData.Account.Market;
                        var plabels = await prs.GetLabels();
                        if(plabels.StatusCode == System.Net.HttpStatusCode.OK) {
                            this.Labels = plabels.Data;
                        }
                        this.CheckAllowedPlugins();
                        this.TryInitAll();
                        this.ConnectionData.OverrideApiUrlList?.ForEach(OverrideApiBaseUrl);
                        this.OnApplicationLogin(this, this.Username, this.ConnectionData?.Account?.AccountNumber);
                    }
                    return data.Ok;
                }
            }
            return false;
        }

        /// <summary>
        /// Explicit login. If a session token already exists it returns true without checking the
        /// given credentials.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> LoginAsync(string username, string password) {
            var prs = this.GetApi<AmProviderServicesApi>();
            var api = this.GetApi<AmDesktopAppApi>();
            if(this.ConnectionData?.Token?.AccessToken == null) {
                // Clearing the stored UId makes later LoginAsync() calls use username and
                // password.
                this.UId = string.Empty;
                this.UIdBaseUrl = String.Empty;
                _logger.Info(() => { return "Login in to AM apis with provided credentials"; });
                if(this.DiscoveryData == null || DiscoveryData.ApiUser != username) {
                    this.DiscoveryData = await this.DiscoverApis(username);
                }
                var data = await api.MakeConnectionAsync(username, password);
                if(data.Ok) {
                    this.ConnectionData = data.Data;
                    this.Username = username;
                    // The credentials are saved, encrypted, only after the server accepted them.
                    this.Password = password;
                    this.TryInitLoginTimer();
                    this.Market = ConnectionData.Account.Market;
                    var plabels = await prs.GetLabels();
                    if(plabels.StatusCode == System.Net.HttpStatusCode.OK) {
                        this.Labels = plabels.Data;
                    }
                    this.CheckAllowedPlugins();
                    this.TryInitAll();
                    this.ConnectionData.OverrideApiUrlList?.ForEach(OverrideApiBaseUrl);
                    this.OnApplicationLogin(this, username, this.ConnectionData?.Account?.AccountNumber);
                }
                return data.Ok;
            }
            return true;
        }

        /// <summary>
        /// Finds the APIs whose type name matches the override's ApiName, ignoring case. An unknown
        /// name logs a warning and changes nothing. Each match gets the URL, which covers several
        /// plugins exposing the same API type.
        /// </summary>
        private void OverrideApiBaseUrl(OverrideApiUrl overrideApiUrl) {
            var apis = GetApis(overrideApiUrl.ApiName).ToList();
            if(!apis.Any()) {
                _logger.Warn($"Tried to override API BaseUrl for non-existing API {overrideApiUrl.ApiName}");
                return;
            }
            foreach(var api in apis) {
                _logger.Info($"Overriding {overrideApiUrl.ApiName} BaseUrl to {overrideApiUrl.ApiUrl}");
                api.RegisterOverrideBaseUrl(overrideApiUrl.ApiUrl);
            }
        }

        /// <summary>
        /// Needs an existing access token and returns false otherwise. It sends both tokens, and on
        /// success replaces the whole session and applies its URL overrides again. Labels and
        /// plugin permissions are not re-evaluated here.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> RefreshConnectionAsync() {
            var api = this.GetApi<AmDesktopAppApi>();
            var token = this.ConnectionData?.Token?.AccessToken;
            if(token != null) {
                _logger.Info(() => { return "Refreshing access tokens for the AM apis."; });
                // If RefreshToken is not a string, "as string" sends null.
                var data = await api.RefreshConnectionAsync(token, this.ConnectionData.Token.RefreshToken as string);
                if(data.Ok) {
                    this.ConnectionData = data.Data;
                    this.ConnectionData.OverrideApiUrlList?.ForEach(OverrideApiBaseUrl);
                }
                return data.Ok;
            }
            return false;
        }

        /// <summary>
        /// Errors from one plugin are swallowed so every plugin still gets AppQuit.
        /// </summary>
        public void AppQuit() {
            foreach(var plugin in PluginController.Plugins) {
                try {
                    plugin.AppQuit();
                } catch {

                }
            }
        }

        /// <summary>
        /// Clears the stored credentials, the session and the office (rebuilding the notifiers when
        /// an office was set), then calls AppLogout on each plugin, ignoring their errors. relogin
        /// wins over closeApp. With both false the application stays open and logged out.
        /// </summary>
        public void Logout(bool relogin = false, bool closeApp = true) {
            this.Username = null;
            this.Password = null;
            this.UId = null;
            this.ConnectionData = null;
            this.Office = null;
            foreach(var plugin in PluginController.Plugins) {
                try {
                    plugin.AppLogout();
                }catch {

                }
            }
            if(relogin) {
                Instance.FireApplicationEvent(this, new ApplicationEventArgs("ShowLogin"));
            } else if(closeApp) {
                // Shutdown and window access belong to the UI thread, and Logout can run
                // elsewhere, so both run through the dispatcher.
                Application.Current.Dispatcher.Invoke(() => {
                    Application.Current.Shutdown();
                    Application.Current.MainWindow.Visibility = Visibility.Collapsed;
                });
            }
        }

        public IMainWindow MainWindow {
            get {
                // Null when the main window does not implement IMainWindow.
                return Application.Current.MainWindow as IMainWindow;
            }
        }

        private void ShowFlyout(string name) {
            this.FireChangeScreenEvent(this, "MainWindowFlyout." + name);
        }
        private void ShowMainTab(string name) {
            this.FireChangeScreenEvent(this, "MainWindow." + name);
        }

        /// <summary>
        /// A null window returns false and shows nothing. Otherwise the window opens modally,
        /// centred on its parent or on the application's main window, and its dialog result is
        /// returned.
        /// </summary>
        public bool? ShowDialog(Window window, Window parent = null) {
            if(window == null) return false;
            if(parent == null) parent = Application.Current.MainWindow;
            window.Owner = parent;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            return window.ShowDialog();
        }

        /// <summary>
        /// Modeless display has no dialog result, so this always returns null.
        /// </summary>
        public bool? Show(Window window, WindowStartupLocation startupLocation) {
            window.WindowStartupLocation = startupLocation;
            window.Show();
            return null;
        }

        /// <summary>
        /// The parent is used only for the dialog case. Modeless windows are centred on the screen
        /// and return null.
        /// </summary>
        public bool? Show(Window window, bool showAsDialog = false, Window parent = null) {
            if(showAsDialog) {
                return ShowDialog(window, parent);
            } else {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                window.Show();
                return null;
            }
        }

        /// <summary>
        /// Loads the client record and shows it modally over the main window. A failed response
        /// shows nothing and reports nothing.
        /// </summary>
        public async System.Threading.Tasks.Task ShowClientWindow(string clientId) {
            var pApi = Instance.GetApi<AmProviderServicesApi>();
            var response = await pApi.GetPatientAsync(clientId, true);
            if(response.Ok) {
                new ClientContextWindow() {
                    ViewModel = {
                        ClientContext = response.Data
                    },
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Owner = Instance.MainWindow as Window,
                }.ShowDialog();
            }
        }

        /// <summary>
        /// Modal display uses ShowDialog's owner and centring. Modeless display centres on the
        /// screen.
        /// </summary>
        public void ShowAppointmentDetails(IAppointment appointment, string windowHeader, bool showAsDialog = false, Window parent = null, bool showActionButtons = false) {
            var pView = new AppointmentDetailWindow();
            pView.SetAppointment(appointment, windowHeader, showActionButtons);
            if(showAsDialog) {
                this.ShowDialog(pView, parent);
            } else {
                pView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                pView.Show();
            }
        }

        /// <summary>
        /// Runs on each tick. It copies the queue under the lock, sorted by due time, so new
        /// entries can be queued while it works. At most the five oldest overdue entries are
        /// replayed per tick: with 8 overdue, 5 show now and 3 wait for the next tick two minutes
        /// later.
        /// </summary>
        private async System.Threading.Tasks.Task TryRetrigger() {
            _logger.Trace(() => { return $"Try Retrigger Idle Notifications: {_notificationRetriggerList.Count}"; });
            List<NotificationDescription> sortedList;
            lock(_notificationRetriggerListLocker) {
                sortedList = _notificationRetriggerList.OrderBy(e => e.DueDate).ToList();
            }
            var notificationsToRetrigger = new List<NotificationDescription>();
            foreach(var notification in sortedList) {
                // Strict comparison: an entry becomes due only after its due time has passed.
                if(DateTime.Now > notification.DueDate) {
                    _logger.Trace(() => { return $"Adding Notification to to be retriggered: {notification.NotificationId}:{notification.NotificationType}"; });
                    notificationsToRetrigger.Add(notification);
                }
            }
            foreach(var notification in notificationsToRetrigger.Take(5)) {
                lock(_notificationRetriggerListLocker) {
                    _logger.Trace(() => { return $"Remove notification from the queue: {notification.NotificationId}:{notification.NotificationType}"; });
                    // Each entry leaves the queue before it is shown. A user who is still idle
                    // causes ShowNotification to queue it again with a new due time.
                    _notificationRetriggerList.Remove(notification);
                }
                _logger.Trace(() => { return $"Retrigger notification: {notification.NotificationId}:{notification.NotificationType}"; });
                await this.ShowNotification(notification);
            }
        }

        /// <summary>
        /// White and black with the Information icon take effect only for Custom toasts and the
        /// inactive return value. The typed toasts use fixed colours.
        /// </summary>
        public System.Threading.Tasks.Task<IDesktopAppNotification> ShowNotification(int notificationId, string message, ToastNotificationType type, NotificationSettings settings) {
            return ShowNotification(notificationId, message, type, Colors.White, Colors.Black, PackIconMaterialKind.Information, settings);
        }

        public System.Threading.Tasks.Task<IDesktopAppNotification> ShowNotification(NotificationDescription notification) {
            // Replays pass reTriggered = true, which changes reporting and queuing below.
            return ShowNotification(notification.NotificationId, notification.Message, notification.NotificationType, notification.Foreground, notification.Background, notification.Icon, notification.Settings, true);
        }

        /// <summary>
        /// Shows one notification and handles its server report and idle replay. It returns the
        /// notification object, or null when a replay is queued again or nothing can be shown.
        /// </summary>
        public async System.Threading.Tasks.Task<IDesktopAppNotification> ShowNotification(int notificationId, string message, ToastNotificationType type, Color foreground, Color background, PackIconMaterialKind icon, NotificationSettings settings, bool reTriggered = false) {
            var rtapi = ApplicationController.Instance.GetRealTimeApi();
            // An inactive setting never displays anything. A positive id is reported as
            // IgnoredOnClient, and an object is still returned to the caller.
            if(!settings.Active) {
                if(notificationId > 0) {
                    _logger.Info($"Notification ignored on client (notificationId:{notificationId}");
                    try {
                        await rtapi.SendNotificationAction(notificationId, Models.NotificationAction.IgnoredOnClient);
                    } catch(Exception ex) {
                        _logger.Error(ex);
                    }
                }
                return new DesktopAppNotification(notificationId, message, foreground, background, icon);
            }
            var idleTime = IdleTimeFinder.GetIdleTime();
            // Example: a first show after 5 idle minutes with WillRetrigger reports ShownOnIddle,
            // is queued and is also displayed now. Its replay with the user still idle sends
            // nothing. A replay after the user returns reports Shown.
            if(notificationId > 0 && !(reTriggered && idleTime.TotalMinutes >= 3 && settings.WillRetrigger)) {
                try {
                    // The report sent back for an alert depends on idle time. Under 3 minutes it
                    // counts as Shown, otherwise as ShownOnIddle. Only ids above zero are
                    // reported, so zero or negative ids are local-only toasts. A replay that finds
                    // the user still idle is only queued again, and is not reported.
                    if(idleTime.TotalMinutes < 3) {
                        await rtapi.SendNotificationAction(notificationId, Models.NotificationAction.Shown);
                    } else {
                        await rtapi.SendNotificationAction(notificationId, Models.NotificationAction.ShownOnIddle);
                    }
                }catch(Exception ex) {
                    _logger.Error(ex);
                }
            }
            // Centered notifications are never queued. A first show reaches the display code even
            // when it was queued, and only a replay stops here.
            if(idleTime.TotalMinutes >= 3 && settings.WillRetrigger) {
                if(settings.WillRetrigger && settings.Position != NotificationPosition.Center) {
                    lock(_notificationRetriggerListLocker) {
                        /*
                        Added 3 min to the DueDate since Minimized windows not showing becomes actively would take incredibly
                        long to show.
                        */
                        _notificationRetriggerList.Add(new NotificationDescription() {
                            Message = message,
                            NotificationId = notificationId,
                            NotificationType = type,
                            Settings = settings,
                            Background = background,
                            Foreground = foreground,
                            DueDate = DateTime.Now.AddMinutes(3),
                            Icon = icon
                        });
                    }
                }
                // Callers of a replay must expect null.
                if(reTriggered) return null;
            }

            try {
                // Sound plays before display, for every position. A sound failure is logged and
                // does not stop the notification.
                PlaySound.PlayDefaultSound(settings.Sound);
            } catch(Exception ex) {
                _logger.Error(ex);
            }
            
            try {
                // Gives the text one enclosing root element, so markup with several top-level
                // parts forms a single XML element for the views.
                message = "<root>" + message + "</root>";

                if(settings.Position == NotificationPosition.Center) {
                    // The centered dialog ignores the type and colours and uses only id, message
                    // and icon.
                    var notf = new DesktopAppNotificationForDialog(notificationId, message, icon);
                    // The dialog is a WPF window, so it must be built and shown on the dispatcher
                    // thread. This method can be reached from timer and realtime callbacks that
                    // run on pool threads.
                    this.CheckAndInvoke(() => {
                        var dlg = new NotificationDialog();
                        dlg.Animate = settings.Animate;
                        dlg.UpdateDesktopAppNotification(notf);
                        dlg.Show();
                    });
                    // CheckAndInvoke is synchronous, so the dialog has been shown by the time this
                    // returns.
                    return notf;
                }

                Notifier notifier = null;
                // A position other than the four corners, with Center handled above, leaves the
                // notifier null, and nothing is shown.
                switch(settings.Position) {
                    case NotificationPosition.TopLeft:
                        notifier = topLeftNotifier;
                        break;
                    case NotificationPosition.TopRight:
                        notifier = topRightNotifier;
                        break;
                    case NotificationPosition.BottomLeft:
                        notifier = bottomLeftNotifier;
                        break;
                    case NotificationPosition.BottomRight:
                        notifier = bottomRightNotifier;
                        break;
                    default:
                        break;
                }

                DesktopAppNotification notification = null;
                if(notifier != null) {
                    // Each standard type has fixed colours and icon. Warning is white on orange
                    // with the Alert icon. Only Custom uses the foreground, background and icon
                    // that were passed in.
                    switch(type) {
                        case ToastNotificationType.Warning:
                            notification = new DesktopAppNotification(notificationId, message, Colors.White, Colors.Orange, PackIconMaterialKind.Alert);
                            // The factory returns the instance built here, so the caller receives
                            // the same object that is displayed.
                            notifier.Notify<DesktopAppNotification>(() => notification);
                            break;
                        case ToastNotificationType.Information:
                            notification = new DesktopAppNotification(notificationId, message, Colors.White, Colors.DodgerBlue, PackIconMaterialKind.Information);
                            notifier.Notify<DesktopAppNotification>(() => notification);
                            break;
                        case ToastNotificationType.Success:
                            notification = new DesktopAppNotification(notificationId, message, Colors.White, Colors.Green, PackIconMaterialKind.Check);
                            notifier.Notify<DesktopAppNotification>(() => notification);
                            break;
                        case ToastNotificationType.Error:
                            notification = new DesktopAppNotification(notificationId, message, Colors.White, Colors.Red, PackIconMaterialKind.Error);
                            notifier.Notify<DesktopAppNotification>(() => notification);
                            break;
                        case ToastNotificationType.Custom:
                            notification = new DesktopAppNotification(notificationId, message, foreground, background, icon);
                            notifier.Notify<DesktopAppNotification>(() => notification);
                            break;
                        default:
                            break;
                    }
                }

                // Null when no corner notifier was chosen or the type matched no case.
                return notification;
            } catch(Exception ex) {
                _logger.Error(ex);
                // Display errors are logged and rethrown to the caller, while sound and report
                // errors are only logged.
                throw;
            }
        }

        /// <summary>
        /// Runs the action inline on the UI thread, and otherwise awaits it on the dispatcher.
        /// Application.Current must exist.
        /// </summary>
        public async System.Threading.Tasks.Task CheckAndInvokeAsync(Action action) {
            if(Application.Current.Dispatcher.CheckAccess()) {
                action.Invoke();
            } else {
                await Application.Current.Dispatcher.InvokeAsync(action);
            }
        }

        /// <summary>
        /// Blocking variant: from another thread the caller waits until the dispatcher has run the
        /// action.
        /// </summary>
        public void CheckAndInvoke(Action action) {
            if(Application.Current.Dispatcher.CheckAccess()) {
                action.Invoke();
            } else {
                Application.Current.Dispatcher.Invoke(action);
            }
        }
    }
}
