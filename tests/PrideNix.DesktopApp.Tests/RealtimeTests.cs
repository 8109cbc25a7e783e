/*
 * Exercises the realtime notification APIs against two kinds of server: a separately launched hub
 * process and a FakeServer scripted with the older SignalR endpoints and the history endpoint. The
 * hub test runs the private login handler and waits for the connection. It then posts
 * notifications into the hub and checks that only the handler whose filter matches the type
 * receives them, and only for the current office. Finally it reads back the hub's recorded
 * invocations. The listener classes collect what reaches them so the tests can assert on counts.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Plugins;
using Xunit;

namespace PrideNix.DesktopApp.Tests
{
    public class RealtimeTests
    {
        /// <summary>
        /// A controller of a plugin as far as notifications go: one filtered handler on the
        /// application's notification event.
        /// </summary>
        private class ConfirmationsListener
        {
            /// <summary>
            /// A blocking collection lets the test wait with a timeout, since delivery from the hub
            /// is asynchronous.
            /// </summary>
            public readonly BlockingCollection<Notification> Received = new BlockingCollection<Notification>();

            [NotificationEventFilter(NotificationType.AppointmentConfirmation)]
            public void NotificationEvent_MessageReceived(object sender, NotificationEventArgs args) => Received.Add(args.Notification);
        }

        private class ReviewsListener
        {
            public int Count;

            [NotificationEventFilter("NewReview")]
            public void NotificationEvent_MessageReceived(object sender, NotificationEventArgs args) => Count++;
        }

        /// <summary>
        /// The stand-in notification hub (stubs/NotificationHub.Server), started on a free port.
        /// </summary>
        private sealed class HubServer : IDisposable
        {
            private readonly Process _process;
            public readonly string Url;
            /// <summary>
            /// The same random token is given to the hub process on its command line and to the
            /// client through ConnectionData, so the two sides match for each test run.
            /// </summary>
            public readonly string Token = "core-token-" + Guid.NewGuid().ToString("N");

            public HubServer()
            {
                // Binding to port 0 makes the operating system choose a free port. The port is
                // read and the listener stopped so the hub process can bind it.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
                probe.Stop();
                var root = AppDomain.CurrentDomain.BaseDirectory;
                while (!Directory.Exists(Path.Combine(root, "stubs"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
                // The parent of the output folder is taken as the build configuration name, so the
                // hub is loaded from the same configuration's build.
                var configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name;
                var dll = Path.Combine(root, $"stubs/NotificationHub.Server/bin/{configuration}/net10.0/NotificationHub.Server.dll");
                _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {Url} --token {Token} --pathbase /amrealtimeapicore --Logging:LogLevel:Default=Warning")
                    { UseShellExecute = false });
                // Polls every 100 ms for up to about ten seconds until the invocations endpoint
                // answers. If it never does, the constructor returns anyway.
                for (var i = 0; i < 100 && Invocations() == null; i++) Task.Delay(100).Wait();
            }

            public JArray Invocations()
            {
                try { return JArray.Parse(new WebClient().DownloadString(Url + "invocations")); } catch (WebException) { return null; }
            }

            public void Post(string json) => new WebClient().UploadString(Url + "notify", json);

            public void Dispose()
            {
                // Kill is followed by WaitForExit so the process and its port are gone before the
                // next test starts.
                _process.Kill();
                _process.WaitForExit();
            }
        }

        [Fact]
        public async Task AHubNotificationReachesTheFilteredHandlerOfItsOfficeAndActionsReachTheHub()
        {
            using (var hub = new HubServer())
            {
                Seam.Compose(typeof(CorePlugin));
                var api = new AmRealtimeApiCore();
                api.RegisterDiscoveredBaseUrl(hub.Url, "user-1");
                Seam.Register<CorePlugin>(new IApi[] { api });
                Seam.App.ConnectionData = new ConnectionData
                {
                    Token = new Token { AccessToken = "token-1", SignalRCoreToken = hub.Token },
                    User = new User { Id = "person-1" }
                };
                // The office id decides delivery: the notification posted for office-2 is expected
                // never to reach a handler.
                Seam.App.Office = new Office { Id = "office-1" };
                var confirmations = new ConfirmationsListener();
                var reviews = new ReviewsListener();
                Seam.App.NotificationEvent += confirmations.NotificationEvent_MessageReceived;
                Seam.App.NotificationEvent += reviews.NotificationEvent_MessageReceived;
                try
                {
                    // Login handling is private, so it is invoked by reflection with the
                    // controller as sender, the user name and a null third argument.
                    typeof(ApplicationController).GetMethod("OnApplicationLogin", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(Seam.App, new object[] { Seam.App, "user-1", null });
                    for (var i = 0; i < 100 && !api.RealTimeApiConnected; i++) await Task.Delay(100);
                    Assert.Same(api, Seam.App.GetRealTimeApi());

                    hub.Post("{\"Type\":\"AppointmentConfirmation\",\"NotificationId\":41,\"LocationId\":\"office-2\",\"Data\":{}}");
                    hub.Post("{\"Type\":\"AppointmentConfirmation\",\"NotificationId\":42,\"LocationId\":\"office-1\",\"Data\":{\"AppointmentId\":\"a-9\"}}");

                    // The office-2 notification is posted first. Receiving 42 and then finding the
                    // collection empty shows that only the office-1 notification got through.
                    Assert.True(confirmations.Received.TryTake(out var notification, 10000));
                    Assert.Equal(42, notification.NotificationId);
                    Assert.Equal("a-9", notification.GetDataAs<IAppointmentConfirmation>().AppointmentId);
                    Assert.Empty(confirmations.Received);
                    Assert.Equal(0, reviews.Count);

                    await api.SendNotificationAction(42, NotificationAction.Clicked);

                    var invocation = hub.Invocations()[0];
                    Assert.Equal("ExecuteAction", (string)invocation["method"]);
                    // The notification id is sent as a string, followed by the machine name, the
                    // user id from ConnectionData, and the action as an integer.
                    Assert.Equal(new JArray("42", Seam.App.MachineName, "person-1", (int)NotificationAction.Clicked), invocation["arguments"]);
                }
                finally
                {
                    // ApplicationController is one process-wide instance, so the handlers and
                    // office are removed even when an assertion fails, keeping later tests
                    // unaffected.
                    Seam.App.NotificationEvent -= confirmations.NotificationEvent_MessageReceived;
                    Seam.App.NotificationEvent -= reviews.NotificationEvent_MessageReceived;
                    Seam.App.Office = null;
                    await api.Disconnect();
                }
            }
        }

        [Fact]
        public async Task TheHistoryIsReadPageWiseWithTheBearerToken()
        {
            using (var server = new FakeServer())
            {
                server.On("GET", "api/notifications/history", 200,
                    "{\"RecordsCount\":1,\"Records\":[{\"Id\":5,\"State\":2,\"NotificationType\":\"ChatMessage\",\"Content\":{\"Type\":\"ChatMessage\",\"NotificationId\":5,\"Data\":{\"Message\":\"Hi\"}}}]}");
                Seam.Compose(typeof(CorePlugin));
                var api = new AmRealtimeApiCore().At(server);
                Seam.Register<CorePlugin>(new IApi[] { api });
                Seam.SignIn("abc");

                // Asks for 20 records, not detailed, from id 4. The query asserted below shows
                // these becoming top, detailed and fromId, with notificationType=All.
                var response = await api.GetNotificationHistory(20, null, 4);

                Assert.True(response.Ok);
                Assert.Equal(NotificationState.Shown, response.Data[0].State);
                Assert.Equal("Hi", response.Data[0].Content.GetDataAs<ITextMessage>().Message);
                var request = server.Last("api/notifications/history");
                // At keeps the API's own path, so the request lands under /realtimeapicore even on
                // the test server.
                Assert.Equal("/realtimeapicore/api/notifications/history", request.Path);
                Assert.Equal("?notificationType=All&top=20&detailed=False&fromId=4", request.Query);
                Assert.Equal("Bearer abc", request.Authorization);
            }
        }

        [Fact]
        public async Task TheLegacyHubStaysClosedAfterDisconnect()
        {
            using (var server = new FakeServer())
            {
                // The older SignalR hub, over long polling (the server-sent events attempt gets 404).
                server.On("GET", "signalr/negotiate", 200, "{\"Url\":\"/amrealtimeapi/signalr\",\"ConnectionToken\":\"t-1\",\"ConnectionId\":\"c-1\",\"KeepAliveTimeout\":20.0,"
                    + "\"DisconnectTimeout\":30.0,\"ConnectionTimeout\":110.0,\"TryWebSockets\":false,\"TransportConnectTimeout\":5.0,\"LongPollDelay\":0.5,\"ProtocolVersion\":\"2.1\"}");
                server.On("POST", "signalr/connect", 200, "{\"C\":\"m-1\",\"S\":1,\"M\":[]}");
                server.On("GET", "signalr/start", 200, "{\"Response\":\"started\"}");
                server.On("POST", "signalr/poll", 200, "{\"C\":\"m-2\",\"M\":[]}");
                server.On("POST", "signalr/send", 200, "{\"I\":\"0\"}");
                server.On("POST", "signalr/abort", 200, "");
                Seam.Compose(typeof(CorePlugin));
                Seam.App.ConnectionData = new ConnectionData { Token = new Token { AccessToken = "token-1" }, Account = new Account { AccountNumber = 7 } };
                var api = new AmRealtimeApi();
                api.RegisterDiscoveredBaseUrl(server.Url, "user-1");
                // No login is run here: registering the base URL is what the loop waits on until
                // the legacy client reports connected.
                for (var i = 0; i < 100 && !api.RealTimeApiConnected; i++) await Task.Delay(100);
                Assert.True(api.RealTimeApiConnected);

                await api.Disconnect();
                // The one-second pause gives any reconnect attempt time to reach the server. A
                // second negotiate request would show the connection reopening.
                await Task.Delay(1000);

                Assert.Single(server.Requests, request => request.Path.EndsWith("signalr/negotiate"));
                Assert.False(api.RealTimeApiConnected);
            }
        }
    }
}
