/*
 * Connects the app to a SignalR realtime notification hub, sends chat and notification calls
 * through it, and reads notification history over REST. Init subscribes to login, and each login
 * starts InitSocketConnection on a background task. InitSocketConnection replaces any existing
 * connection with a new one, attaches the "notify" handler that turns messages into notification
 * events, starts it, joins the account group and wires lifecycle handlers. The Closed handler
 * starts a new connect unless Disconnect has already nulled the hub field. The hub calls use
 * serverHub, which InitSocketConnection creates.
 */
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Logging;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Utils;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Net;
using System.Threading.Tasks;

namespace PrideNix.DesktopApp.Core.Api
{
    public class AmRealtimeApi : ApiBase, IAmRealtimeApi
    {
        private static Logger _logger = new Logger(typeof(AmRealtimeApi));

        /// <summary>
        /// Default comes from ApiSettings; RegisterDiscoveredBaseUrl swaps in the discovered host,
        /// scheme and port and keeps the path.
        /// </summary>
        private string notificationsUrl;
        /// <summary>
        /// Null after Disconnect, which the Closed handler checks to skip reconnecting; otherwise
        /// it is replaced on every connect.
        /// </summary>
        private HubConnection notificationHub;
        /// <summary>
        /// Proxy for the "RealTimeNotifier" hub, recreated with each new connection.
        /// </summary>
        private IHubProxy serverHub;

        /// <summary>
        /// True only while a login-triggered connect runs, so repeated logins don't queue extra
        /// background connects.
        /// </summary>
        private bool initingSocketConnection;
        /// <summary>
        /// Read and set under initingLocker when InitSocketConnection starts, and cleared in its
        /// finally block.
        /// </summary>
        private bool initing;
        private readonly object initingLocker = new object();

        public AmRealtimeApi()
        {
            SetDefaultUri("https://api.example/AMRealTimeAPI");

            // The default is registered before the read, so the lookup on the next line has a
            // value to fall back to.
            ApiSettings.Instance.AddDefaultSetting(typeof(AmRealtimeApi), "NotificationsUrl", "https://api.example/amrealtimeapi");
            notificationsUrl = ApiSettings.Instance.GetApiSetting<string>(typeof(AmRealtimeApi), "NotificationsUrl");
        }

        public override string GetAutorizationToken()
        {
            return ApplicationController.Instance.AccessToken;
        }

        public override void Init()
        {
            base.Init();
            // Removing the handler first keeps exactly one subscription when Init runs again from
            // RegisterDiscoveredBaseUrl.
            ApplicationController.Instance.Login -= Application_Login;
            ApplicationController.Instance.Login += Application_Login;

        }

        private void Application_Login(object sender, ApplicationLoginEventArgs args)
        {
            if (initingSocketConnection)
                return;

            // The connect runs on the thread pool, so the code raising Login does not wait for the
            // socket to start.
            Task.Run(async () =>
            {
                try
                {
                    initingSocketConnection = true;
                    await InitSocketConnection();
                }
                finally
                {
                    initingSocketConnection = false;
                }
            });
        }


        public override void RegisterDiscoveredBaseUrl(string baseUrl, string user)
        {
            // Acts only until a host change has been registered and only for a user other than the
            // last one registered.
            if (!DiscoveryOk && !string.Equals(user, DiscoveryUser))
            {
                UriBuilder discovered = new UriBuilder(baseUrl);
                UriBuilder newBaseUrl = new UriBuilder(Uri)
                {
                    Host = discovered.Host,
                    Scheme = discovered.Scheme,
                    Port = discovered.Port
                };

                var newURI = newBaseUrl.Uri.ToString();

                // Re-initializes when the API was never initialized or the URI really changed; the
                // comparison ignores case. If neither holds, DiscoveryOk stays unset, so later
                // calls are processed again.
                if(!Initialized || !string.Equals(newURI, Uri, StringComparison.InvariantCultureIgnoreCase))
                {
                    Uri = newURI;
                    _logger.Info(()=> $"Registering new host for: {GetType()}");
                    DiscoveryOk = true;
                    DiscoveryUser = user;

                    //re-initialize
                    Init();
                }


                // The notification URL gets the same host, scheme and port, and its own path is
                // kept.
                UriBuilder newNotificationsUrl = new UriBuilder(notificationsUrl);
                newNotificationsUrl.Host = discovered.Host;
                newNotificationsUrl.Scheme = discovered.Scheme;
                newNotificationsUrl.Port = discovered.Port;

                var newNotificationsUri = newNotificationsUrl.Uri.ToString();

                //re-initialize the socket connection
                if(!string.Equals(newNotificationsUri, notificationsUrl, StringComparison.InvariantCultureIgnoreCase))
                {
                    notificationsUrl = newNotificationsUri;

                    _logger.Info(() => $"Registering new host for: {GetType()} RealTime");
                    
                    // The returned task is not awaited; if a connect is already in progress, the
                    // initing check makes this call return at once.
                    InitSocketConnection();
                }
            }
        }

        /// <summary>
        /// True only after JoinGroup succeeds; cleared on Closed, on a failed connect and by
        /// Disconnect.
        /// </summary>
        public bool RealTimeApiConnected { get; set; }

        public async Task CloseChatSessionForRecipient(string personId, string address)
        {
            // Only "VirtualChat" is scoped to the person, for example personId "42" gives
            // "VirtualChat:42"; any other address is sent unchanged.
            string usedAddressString = address == "VirtualChat" ? address + ":" + personId : address;
            string signalRToken = ApplicationController.Instance.ConnectionData?.Token?.SignalRToken;

            // Hub failures propagate to the caller here, unlike StartChatSession, which catches
            // them and returns false.
            await serverHub.Invoke("CloseChatSessionForRecipient", signalRToken, usedAddressString);
        }

        public async Task<bool> StartChatSession(string personId, string address)
        {
            try
            {
                string usedAddressString = address == "VirtualChat" ? address + ":" + personId : address;

                await serverHub.Invoke("StartChatSession", usedAddressString);
                return true;
            }
            catch (Exception e)
            {
                _logger.Error(() => "Error updating notification action: " + e.Message, nameof(StartChatSession));

                // Starts a new connect only when there is no hub or it is not connected; the
                // method still returns false.
                if (notificationHub == null || notificationHub.State != ConnectionState.Connected)
                {
                    InitSocketConnection();
                }
                return false;
            }

        }

        public async Task MarkAllAsShown()
        {
            _logger.Info(() => $"Marking all notifications as Shown");
            var signalRToken = ApplicationController.Instance.ConnectionData?.Token?.SignalRToken;
            var userId = ApplicationController.Instance.ConnectionData?.User?.Id;

            // Without the token, no hub call is made and the method returns quietly after logging.
            if (String.IsNullOrEmpty(signalRToken))
            {
                _logger.Error("No SignalRToken found in the current connection data: aborting", nameof(MarkAllAsShown));
                return;
            }
            try
            {

                await serverHub.Invoke("MarkAllUnreadAsShown", signalRToken, new
                {
                    host = ApplicationController.Instance.MachineName,
                    userId = userId
                });
            }
            catch (Exception e)
            {
                _logger.Error(() => "Error updating marking notifications as shown: " + e.Message, nameof(MarkAllAsShown));
            }

        }
        public async Task SendNotificationAction(int notificationId, NotificationAction action)
        {
            _logger.Info(() => $"Updating notification action to: {action}");
            var signalRToken = ApplicationController.Instance.ConnectionData?.Token?.SignalRToken;
            var userId = ApplicationController.Instance.ConnectionData?.User?.Id;


            if (String.IsNullOrEmpty(signalRToken))
            {
                _logger.Error("No SignalRToken found in the current connection data: aborting", nameof(SendNotificationAction));
                return;
            }

            try
            {
                // The machine name and user id go with the action; Propagate is always false from
                // this client.
                await serverHub.Invoke("ExecuteAction", signalRToken, new RealtimeNotificationAction
                {
                    Action = action,
                    Host = ApplicationController.Instance.MachineName,
                    RealTimeNotificationId = notificationId,
                    UserId = userId,
                    Propagate = false
                });
            }
            catch (Exception e)
            {
                _logger.Error(() => "Error updating notification action: " + e.Message, nameof(SendNotificationAction));

                // The reconnect is started without awaiting, and this call still ends without
                // reporting the failure.
                if (notificationHub == null || notificationHub.State != ConnectionState.Connected)
                {
                    InitSocketConnection();
                }
            }
        }


        public async Task InitSocketConnection()
        {
            // A non-empty SignalRCoreToken makes this method do nothing, so no connection is made.
            if (!string.IsNullOrEmpty(ApplicationController.Instance.ConnectionData?.Token?.SignalRCoreToken))
            {
                return;
            }


            // Guards against overlapping connects: Closed handlers and error paths call this
            // method without awaiting it, from other threads.
            lock (initingLocker)
            {
                // A concurrent caller returns at once without waiting, so its task can complete
                // before any connection exists.
                if (initing)
                {
                    return;
                }

                initing = true;
            }

            try
            {
                _logger.Info(() => "Connecting to realtime api: " + notificationsUrl);
                // The previous connection is stopped if connected and always disposed before the
                // field is replaced.
                if (notificationHub != null)
                {
                    if (notificationHub.State == ConnectionState.Connected)
                        notificationHub.Stop();

                    notificationHub.Dispose();
                }

                notificationHub = new HubConnection(notificationsUrl);

                notificationHub.Headers.Add("User-Agent", UserAgentString.QuareviaCommsAssistantUserAgent);
                // Proxies and their handlers are set up before Start, as the SignalR client needs
                // them in place when the connection starts.
                serverHub = notificationHub.CreateHubProxy("RealTimeNotifier");
                serverHub.On("notify", (notification) =>
                {
                    try
                    {
                        _logger.Trace($"RTAPI: {JsonConvert.SerializeObject(notification)}");

                        bool isHidden = false;

                        // notification is dynamic, so a message without Hidden throws
                        // RuntimeBinderException and is treated as not hidden.
                        try { isHidden = notification.Hidden; }
                        catch (RuntimeBinderException) { }

                        // Messages without a NotificationId are logged but raise no event.
                        if (notification.NotificationId != null)
                        {
                            // Data is expected to be a JObject; a cast or conversion failure is
                            // caught below and logged, and the message is dropped.
                            ApplicationController.Instance.FireNotificationEvent(this, new NotificationEventArgs(new Notification
                            {
                                Type = notification.Type,
                                NotificationId = notification.NotificationId,
                                Hidden = isHidden,
                                Data = ((JObject)notification.Data).ToObject<ExpandoObject>()
                            }));
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e);
                    }
                });

                // This is a process-wide setting and applies to every HTTP connection the app
                // opens, not only this hub.
                ServicePointManager.DefaultConnectionLimit = 10;

                try
                {
                    _logger.Info(() => $"Starting RealtimeApi Hub");
                    await notificationHub.Start();

                    var accountNumber = ApplicationController.Instance.ConnectionData?.Account?.AccountNumber;
                    // Without an account number the hub stays started, but no group is joined and
                    // RealTimeApiConnected stays false.
                    if (!accountNumber.HasValue)
                    {
                        _logger.Info("No Account number available to init the signalR connection: aborting");
                        return;
                    }


                    _logger.Info(() => $"joining group {accountNumber}");
                    await serverHub.Invoke("JoinGroup", accountNumber);


                    RealTimeApiConnected = true;

                    // These handlers are attached only after a successful join; each new
                    // HubConnection gets its own set.
                    notificationHub.ConnectionSlow += () =>
                    {
                        _logger.Info(() => $"RealtimeApi signalR socket connection is slow and will probably timeout soon!");
                    };

                    notificationHub.Reconnected += () =>
                    {
                        _logger.Info(() => $"RealtimeApi signalR socket connection Reconnected!");
                    };

                    notificationHub.Reconnecting += () =>
                    {
                        _logger.Debug(() => $"RealtimeApi signalR socket reconnecting!");
                    };

                    notificationHub.Received += (t) =>
                    {
                        _logger.Debug(() => $"RealtimeApi signalR socket data recieved!");
                    };
                    notificationHub.StateChanged += (StateChange s) =>
                    {
                        _logger.Debug(() => $"RealtimeApi signalR socket state changed from '{s.OldState}' to '{s.NewState}'");
                    };
                    notificationHub.Error += (Exception e) =>
                    {
                        _logger.Error(() => "RealtimeApi signalR error: " + e.Message, nameof(InitSocketConnection));
                    };
                    // Stop inside Disconnect also raises Closed, which is why Disconnect clears
                    // the field before stopping.
                    notificationHub.Closed += () =>
                    {
                        _logger.Error(() => "RealtimeApi signalR socket connection Closed!", nameof(InitSocketConnection));
                        _logger.Info(() => $"Trying to force a reconnect by initializing again");
                        RealTimeApiConnected = false;
                        // Closing starts a full reconnect, unless Disconnect closed it; the initing
                        // flag stops it from overlapping another connect already running.
                        if (notificationHub != null)
                            InitSocketConnection();
                    };
                }
                catch (Exception e)
                {
                    // RefreshOnlineStatus is called so that the next online check makes a fresh
                    // connection.
                    RealTimeApiConnected = false;

                    //force a fresh connection up on next time:
                    ApplicationController.Instance.RefreshOnlineStatus();

                    _logger.Error(e);
                }
            }
            finally
            {
                // Cleared on every exit, including the early return and failures, so a later
                // attempt can run.
                initing = false;
            }
        }

        public Task Disconnect()
        {
            // Cleared first, so that the Closed handler that Stop fires does not reconnect.
            var hub = notificationHub;
            notificationHub = null;

            if (hub != null)
            {
                // Stop only runs on a connected hub, while Dispose always runs.
                if (hub.State == ConnectionState.Connected)
                    hub.Stop();

                hub.Dispose();
            }

            RealTimeApiConnected = false;

            // All the work above is synchronous, so an already completed task is returned.
            return Task.CompletedTask;
        }

        public async Task<ApiResponse<List<NotificationHistoryEntry>>> GetNotificationHistory(int top, DateTime? fromDate, int? fromId, bool detailed = false)
        {
            var parameters = new ApiCallParameters();
            // No access token is sent; the SignalR token in the query string identifies the
            // caller.
            parameters.RequiresAuthorization = false;

            var signalRToken = ApplicationController.Instance.ConnectionData?.Token?.SignalRToken;

            if (String.IsNullOrEmpty(signalRToken))
            {
                _logger.Error("No SignalRToken found in the current connection data: aborting", nameof(GetNotificationHistory));
                // A missing token gives an error response with NoContent status instead of a
                // request.
                return ApiResponse.Error<List<NotificationHistoryEntry>>("Token not yet available? did you login?", HttpStatusCode.NoContent);
            }

            parameters.AddParameter("notificationType", "All", ParameterType.QueryString);
            parameters.AddParameter("token", signalRToken, ParameterType.QueryString);
            parameters.AddParameter("top", top, ParameterType.QueryString);


            parameters.AddParameter("detailed", detailed, ParameterType.QueryString);

            if (fromDate.HasValue)
            {
                parameters.AddParameter("fromDate", fromDate, ParameterType.QueryString);
                // toDate is one day after the local time now, so entries from today up to the
                // request are included.
                parameters.AddParameter("toDate", DateTime.Now.AddDays(1), ParameterType.QueryString);
            }

            if (fromId.HasValue)
            {
                parameters.AddParameter("fromId", fromId, ParameterType.QueryString);
            }

            return await GetData<List<NotificationHistoryEntry>>("notifications/history",
                parameters);
        }


    }
}
