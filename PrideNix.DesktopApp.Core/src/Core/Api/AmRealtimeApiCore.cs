/*
 * Connects the desktop app to a SignalR notifications hub and to a REST notification-history
 * endpoint. A login with a SignalR token starts the hub connection. Discovery can move both the
 * REST base Uri and the notifications URL to a new host, which re-runs Init and reconnects.
 * Incoming "broadcast-receive" messages are deserialized and raised through ApplicationController,
 * while other methods invoke hub methods for chat sessions and notification actions.
 * InitSocketConnection replaces any existing hub, and a lock-guarded flag drops overlapping
 * connects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Logging;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Utils;
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using RestSharp;

namespace PrideNix.DesktopApp.Core.Api
{
    /// <summary>
    /// API handling.
    /// </summary>
    public class AmRealtimeApiCore : ApiBase, IAmRealtimeApi
    {
        private static readonly Logger s_logger = new Logger(typeof(AmRealtimeApiCore));

        public AmRealtimeApiCore()
        {
            SetDefaultUri("https://realtime.example/realtimeapicore");

            // The default is registered first so the read on the next line has a value for this
            // key even when nothing else sets one.
            ApiSettings.Instance.AddDefaultSetting(typeof(AmRealtimeApiCore), nameof(NotificationsUrl), @"https://realtime.example/amrealtimeapicore");
            _notificationsUrl = ApiSettings.Instance.GetApiSetting<string>(typeof(AmRealtimeApiCore), nameof(NotificationsUrl));
        }

        private string _notificationsUrl;
        public string NotificationsUrl => _notificationsUrl;
        private HubConnection _notificationHub;

        public override string GetAutorizationToken()
        {
            return ApplicationController.Instance.AccessToken;
        }

        public override void Init()
        {
            base.Init();

            // Removing before adding keeps exactly one Login handler, because Init runs again each
            // time discovery registers a new host.
            ApplicationController.Instance.Login -= Application_Login;
            ApplicationController.Instance.Login += Application_Login;
        }

        private void Application_Login(object sender, ApplicationLoginEventArgs args)
        {
            if (!string.IsNullOrEmpty(ApplicationController.Instance.ConnectionData?.Token?.SignalRCoreToken))
            {
                // Task.Run lets the Login event return without waiting for the hub to start. A
                // connect failure is caught and logged inside InitSocketConnection.
                Task.Run(async () => await InitSocketConnection());
            }
        }

        /// <summary>
        /// Register a new base URL found using the Discovery service
        /// </summary>
        public override void RegisterDiscoveredBaseUrl(string baseUrl, string user)
        {
            // Acts only while discovery has not yet succeeded and the user differs from the last
            // one registered.
            if (!DiscoveryOk && !string.Equals(user, DiscoveryUser))
            {
                var discovered = new UriBuilder(baseUrl);
                var newUri = new UriBuilder(Uri)
                {
                    Host = discovered.Host,
                    Scheme = discovered.Scheme,
                    Port = discovered.Port

                }.Uri.ToString();

                // Init runs again on the first registration or when the host changed.
                if (!Initialized || !string.Equals(newUri, Uri, StringComparison.InvariantCultureIgnoreCase))
                {
                    Uri = newUri;
                    s_logger.Info(() => $@"Registering new host for: {GetType()}");
                    DiscoveryOk = true;
                    DiscoveryUser = user;
                    Init();
                }

                // The notifications URL is rehosted the same way, independently of whether the
                // REST Uri changed above.
                var uriNotifications = new UriBuilder(_notificationsUrl)
                {
                    Host = discovered.Host,
                    Scheme = discovered.Scheme,
                    Port = discovered.Port
                };

                var newRealtimeApiCoreUrl = uriNotifications.Uri.ToString();

                // Reconnects only when the rehosted URL differs, and only if a SignalR token is
                // already present. Otherwise the next login connects to the new URL.
                if (!string.Equals(newRealtimeApiCoreUrl, _notificationsUrl, StringComparison.InvariantCultureIgnoreCase))
                {
                    s_logger.Info(() => $@"Registering new host for: {GetType()} RealTimeCore");
                    _notificationsUrl = newRealtimeApiCoreUrl;
                    if (!string.IsNullOrEmpty(ApplicationController.Instance.ConnectionData?.Token?.SignalRCoreToken))
                    {
                        // Fire-and-forget, so discovery registration does not wait for the hub to
                        // start.
                        _ = InitSocketConnection();
                    }
                }
            }
        }

        /// <summary>
        /// Guards against overlapping connects; checked and set under _initializingLocker.
        /// </summary>
        private bool _initializingSocketConnection = false;
        private readonly object _initializingLocker = new object();

        public bool RealTimeApiConnected { get; set; }

        public async Task CloseChatSessionForRecipient(string personId, string address)
        {
            // Virtual chat recipients are qualified with the person id: address "VirtualChat" with
            // personId "42" becomes "VirtualChat:42". Any other address is sent unchanged.
            var recipient = address == "VirtualChat" ? $"{address}:{personId}" : address;

            // Unlike StartChatSession, failures here are not caught and reach the caller. The call
            // throws if no hub has been created yet.
            await _notificationHub.InvokeAsync("CloseChatSessionForRecipient", recipient);
        }

        public async Task<bool> StartChatSession(string personId, string address)
        {
            try
            {
                var recipient = address == "VirtualChat" ? $"{address}:{personId}" : address;

                await _notificationHub.InvokeAsync("OpenChatSessionForRecipient", recipient);
                return true;
            }
            catch (Exception ex)
            {
                s_logger.Error(() => $"Error updating notification action: {ex.Message}");

                // Reconnects only when the hub is missing or not connected, because
                // InitSocketConnection stops and disposes an existing connection before replacing
                // it.
                if (_notificationHub == null || _notificationHub.State != HubConnectionState.Connected)
                {
                    _ = InitSocketConnection();
                }
                return false;
            }
        }

        public async Task MarkAllAsShown()
        {
            s_logger.Info(() => $"Marking all notifications as Shown");

            // Person id is null when there is no connection data or user, and is passed to the hub
            // as is.
            var personId = ApplicationController.Instance.ConnectionData?.User?.Id;

            try
            {
                await _notificationHub.InvokeAsync("MarkAllUnreadAsShown", ApplicationController.Instance.MachineName, personId);
            }
            catch (Exception ex)
            {
                s_logger.Error(() => $"Error updating marking notifications as shown: {ex.Message}");
            }

        }
        public async Task SendNotificationAction(int notificationId, NotificationAction action)
        {
            s_logger.Info(() => $"Updating notification action to: {action}");

            var personId = ApplicationController.Instance.ConnectionData?.User?.Id;

            try
            {
                // The notification id is sent as a string, followed by machine name, person id and
                // the action.
                await _notificationHub.InvokeAsync("ExecuteAction", notificationId.ToString(), ApplicationController.Instance.MachineName, personId, action);
            }
            catch (Exception ex)
            {
                s_logger.Error(() => $"Error updating notification action: {ex.Message}");

                if (_notificationHub == null || _notificationHub.State != HubConnectionState.Connected)
                {
                    _ = InitSocketConnection();
                }
            }
        }

        public async Task InitSocketConnection()
        {
            // The lock covers only the check-and-set. A second caller arriving during a connect
            // returns at once instead of waiting for that connect to finish.
            lock (_initializingLocker)
            {
                if (_initializingSocketConnection)
                {
                    return;
                }
                _initializingSocketConnection = true;
            }

            try
            {
                s_logger.Info(() => $"Connecting to RealtimeApiCore: {_notificationsUrl}");

                // The previous hub is stopped, if connected, and disposed before a new one is
                // built, so two connections are not left running.
                if (_notificationHub != null)
                {
                    if (_notificationHub.State == HubConnectionState.Connected)
                    {
                        await _notificationHub.StopAsync();
                    }
                    await _notificationHub.DisposeAsync();
                }

                // Automatic reconnects follow SignalRCoreRetryPolicy. The hub path
                // "/hubs/notifications" is appended to the current notifications URL.
                _notificationHub = new HubConnectionBuilder().WithAutomaticReconnect(new SignalRCoreRetryPolicy())
                    .WithUrl($"{_notificationsUrl}/hubs/notifications", opts =>
                    {
                        opts.Headers.Add("User-Agent", UserAgentString.QuareviaCommsAssistantUserAgent);
                        // The provider reads the token on each call rather than capturing it now,
                        // so reconnects pick up the current token.
                        opts.AccessTokenProvider = () => Task.FromResult(ApplicationController.Instance.ConnectionData?.Token?.SignalRCoreToken);
                    })
                    .Build();

                // Each message is handled in its own try block, so a malformed payload is logged
                // without affecting later messages. A payload that deserializes to null raises no
                // event.
                _notificationHub.On<string>("broadcast-receive", (notificationAsStr) =>
                {
                    try
                    {
                        s_logger.Trace($@"RealtimeApiCore: {notificationAsStr}");
                        var notification = JsonConvert.DeserializeObject<Notification>(notificationAsStr);
                        if (notification != null)
                        {
                            ApplicationController.Instance.FireNotificationEvent(this, new NotificationEventArgs(notification));
                        }
                    }         
                    catch (Exception e)
                    {
                        s_logger.Error(e);
                    }
                });

                // Process-wide static setting that affects every ServicePointManager-based HTTP
                // connection in the app, not only this hub.
                ServicePointManager.DefaultConnectionLimit = 10;

                try
                {
                    _notificationHub.Reconnected += msg =>
                    {
                        s_logger.Info(() => $"RealtimeApiCore signalR socket connection Reconnected: {msg}");
                        return Task.CompletedTask;
                    };

                    _notificationHub.Reconnecting += exception =>
                    {
                        if (exception != null) s_logger.Error(exception, "RealtimeApiCore Reconnecting");
                        return Task.CompletedTask;
                    };

                    // Closed fires when the connection ends for good, including after the retry
                    // policy stops reconnecting. Reconnected does not set the flag back to true.
                    _notificationHub.Closed += async exception =>
                    {
                        if (exception != null) s_logger.Error(exception, "RealtimeApiCore signalR socket connection Closed!");

                        RealTimeApiConnected = false;
                    };
                    s_logger.Info(() => $"Starting RealtimeApiCore Hub");
                    await _notificationHub.StartAsync();
                    // Set only after StartAsync completes without throwing.
                    RealTimeApiConnected = true;
                }
                catch (Exception e)
                {
                    RealTimeApiConnected = false;
                    // After a failed start the online status is refreshed, so it reflects that the
                    // hub is down.
                    ApplicationController.Instance.RefreshOnlineStatus();
                    s_logger.Error(e);
                }
            }
            finally
            {
                // Cleared in finally so a later call can try again after either success or
                // failure.
                _initializingSocketConnection = false;
            }
        }

        public async Task Disconnect()
        {
            // Stops only a connected hub but disposes it in every case. The field keeps the
            // disposed instance until the next InitSocketConnection.
            if (_notificationHub != null)
            {
                if (_notificationHub.State == HubConnectionState.Connected)
                {
                    await _notificationHub.StopAsync();
                }
                await _notificationHub.DisposeAsync();
            }

            RealTimeApiConnected = false;
        }

        /// <summary>
        /// Retrieve notification history
        /// </summary>
        /// <param name="fromDate">Records from this date</param>
        /// <param name="fromId">Records from this Id</param>
        public async Task<ApiResponse<List<NotificationHistoryEntry>>> GetNotificationHistory(int top, DateTime? fromDate, int? fromId, bool detailed = false)
        {
            // Always asks for all notification types with the given page size and detail flag.
            var parameters = new ApiCallParameters { RequiresAuthorization = true };
            parameters.AddParameter("notificationType", "All");
            parameters.AddParameter("top", top);
            parameters.AddParameter("detailed", detailed);

            if (fromDate != null)
            {
                parameters.AddParameter("fromDate", fromDate);

                // A date filter runs up to one day after the current local time. For example,
                // called at 10:00 on day D, toDate is 10:00 on day D+1.
                parameters.AddParameter("toDate", DateTime.Now.AddDays(1));
            }
            if (fromId != null)
                parameters.AddParameter("fromId", fromId);

            // The paged result is copied field by field into a plain list response. When Data or
            // Records is null, Data on the result is null.
            var resultNotificationHistory = await GetData<PagedResult<NotificationHistoryEntry>>("api/notifications/history", parameters);
            var result = new ApiResponse<List<NotificationHistoryEntry>>
            {
                ApiResponseCode = resultNotificationHistory.ApiResponseCode,
                Message = resultNotificationHistory.Message,
                AccessToken = resultNotificationHistory.AccessToken,
                Ok = resultNotificationHistory.Ok,
                StatusCode = resultNotificationHistory.StatusCode
            };

            result.Data = resultNotificationHistory.Data?.Records?.ToList();
            return result;
        }
    }
}
