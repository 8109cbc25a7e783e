/*
 * Drives login through the shared ApplicationController against two fake servers. The first
 * answers discovery and the one-time code calls, and the second answers connections, token refresh
 * and labels. Each test calls Start, which adds those routes, composes and registers the Core apis
 * on the first server and clears stored credentials. The test then logs in by user name, by uid or
 * from what an earlier login stored. It checks the recorded bodies, queries and headers and the
 * session state left on App.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Local;
using PrideNix.DesktopApp.Core.Plugins;
using PrideNix.DesktopApp.Views;
using Xunit;

namespace PrideNix.DesktopApp.Tests
{
    /// <summary>
    /// The login window's jobs through ApplicationController: the Core apis start on a discovery
    /// server (a) that sends them on to the account's server (b).
    /// </summary>
    public class LoginTests
    {
        /// <summary>
        /// One connection answer reused by every test: it yields the tok-1 access token, the ref-1
        /// refresh token, the VET market and the user name checked after uid login; the refresh
        /// test swaps tok-1 for tok-2 to tell the two answers apart.
        /// </summary>
        private const string Connection = "{\"token\":{\"accessToken\":\"tok-1\",\"refreshToken\":\"ref-1\",\"expiresIn\":1800},"
            + "\"account\":{\"accountNumber\":42,\"market\":\"VET\"},\"user\":{\"id\":\"u1\",\"username\":\"ann\"},\"allowedPlugins\":[\"CorePlugin\"]}";

        /// <summary>
        /// Seam.App is one controller shared by all tests, so anything attached to it outlives a
        /// test unless removed.
        /// </summary>
        private static ApplicationController App => Seam.App;

        /// <summary>
        /// No session and nothing stored; a discovers b, b answers connections and labels.
        /// </summary>
        private static AmDesktopAppApi Start(FakeServer a, FakeServer b)
        {
            // The discovery answer lists one server whose baseUrl is the second fake server, which
            // is where the login is expected to move.
            a.On("POST", "serversDiscovery/_byAppliUser", 200, "{\"success\":true,\"servers\":[{\"key\":\"k1\",\"baseUrl\":\"" + b.Url + "\"}]}");
            b.On("POST", "/connections", 200, Connection);
            b.On("GET", "accounts/me/labels", 200, "{\"clients\":\"Patients\"}");
            Seam.Compose(typeof(CorePlugin));
            var desktopApi = new AmDesktopAppApi().At(a);
            Seam.Register<CorePlugin>(new IApi[] { new AmProviderServicesApi().At(a), desktopApi });
            // Saving null for the uid, its base url, the user name and the password keeps values
            // stored by earlier tests from changing how this one logs in.
            foreach (var key in new[] { AppSettings.UId, AppSettings.UIdBaseUrl, AppSettings.Username, AppSettings.Password })
                AppSettings.Instance.SaveSetting(key, null);
            return desktopApi;
        }

        [Fact]
        public async Task UserNameLoginOpensTheSessionOnTheDiscoveredServer()
        {
            using (var a = new FakeServer())
            using (var b = new FakeServer())
            {
                var desktopApi = Start(a, b);
                string loggedIn = null;
                // Records the user name the Login event reports.
                ApplicationLoginEventHandler onLogin = (s, e) => loggedIn = e.Username;
                App.Login += onLogin;
                try
                {
                    Assert.True(await App.LoginAsync("ann", "secret"));
                }
                finally
                {
                    // Removed in finally because App outlives this test.
                    App.Login -= onLogin;
                }

                // The discovery call is expected to send only the user name.
                Assert.Equal("{\"username\":\"ann\"}", a.Last("_byAppliUser").Body);
                // After discovery the desktop api's Uri is expected to start with the second
                // server's URL plus its own amdesktopappapi/v1 prefix.
                Assert.StartsWith(b.Url + "amdesktopappapi/v1", desktopApi.Uri);
                Assert.Equal("{\"username\":\"ann\",\"password\":\"secret\"}", b.Last("/connections").Body);
                // Labels are expected to be fetched after the connection, with the access token
                // from its answer.
                Assert.Equal("Bearer tok-1", b.Last("accounts/me/labels").Authorization);
                Assert.Equal("tok-1", App.ConnectionData.Token.AccessToken);
                Assert.Equal("VET", App.Market);
                Assert.Equal("Patients", App.Labels["clients"]);
                Assert.Equal("ann", loggedIn);
            }
        }

        [Fact]
        public async Task ARefusedPasswordStoresNothing()
        {
            using (var a = new FakeServer())
            using (var b = new FakeServer())
            {
                Start(a, b);
                // Registering the same route again replaces the 200 answer from Start, so the
                // password is refused.
                b.On("POST", "/connections", 401, "{}");

                Assert.False(await App.LoginAsync("ann", "wrong"));

                // A refused login is expected to leave no session, an empty stored name and
                // password, and no labels request.
                Assert.Null(App.ConnectionData);
                Assert.Equal("", App.Username);
                Assert.Equal("", App.Password);
                Assert.Null(b.Last("accounts/me/labels"));
            }
        }

        [Fact]
        public async Task ActivationByCodeLogsInByUIdAndAgainAtStart()
        {
            using (var a = new FakeServer())
            using (var b = new FakeServer())
            {
                Start(a, b);
                // Both code calls go to the first server: one returns a single challenge option,
                // the other a uid with the second server as baseUrl.
                a.On("POST", "otacChallenges", 200, "{\"title\":\"Confirm\",\"options\":[{\"value\":\"mail-1\",\"displayValue\":\"a***@clinic\"}]}");
                a.On("POST", "otacConnections", 200, "{\"uid\":\"uid-9\",\"baseUrl\":\"" + b.Url + "\"}");
                var api = App.GetApi<AmProviderServicesApi>();
                var vm = new LoginStackWindow.Vm { Code = "AB12C" };

                vm.ChallengesResponse = (await api.OtacChallenges(vm.Code)).Data;
                // Selecting the first option is what sends its value, mail-1 per the body checked
                // below, together with the code.
                vm.Options[0].IsSelected = true;
                var otac = await api.OtacConnections(vm.SelectedOption, vm.Code);
                // The uid and base url from the code answer open the session directly on the
                // second server.
                Assert.True(await App.LoginByUIdAsync(otac.Data.Uid, otac.Data.BaseUrl));

                Assert.Equal("{\"code\":\"AB12C\"}", a.Last("otacChallenges").Body);
                Assert.Equal("{\"challengeOption\":\"mail-1\",\"code\":\"AB12C\"}", a.Last("otacConnections").Body);
                // Login by uid is expected to send the uid as the query of the connections call.
                Assert.Equal("?uid=uid-9", b.Last("/connections").Query);
                // The stored user name comes from the user in the connection answer, since none
                // was typed.
                Assert.Equal("ann", App.Username);
                Assert.Equal("tok-1", App.ConnectionData.Token.AccessToken);

                // Clearing session and discovery data makes the no-argument LoginAsync start over
                // from what the uid login stored; the uid query count going from one to two shows
                // it logged in by uid again.
                App.ConnectionData = null;
                App.DiscoveryData = null;
                Assert.True(await App.LoginAsync());
                Assert.Equal(2, Array.FindAll(b.Requests.ToArray(), r => r.Query == "?uid=uid-9").Length);
            }
        }

        [Fact]
        public async Task AUsedCodeIsToldApartAndANewOneAsked()
        {
            using (var a = new FakeServer())
            using (var b = new FakeServer())
            {
                Start(a, b);
                // A used code comes back as 400 with an api code in the body, which
                // ApiResponseCode is expected to carry.
                a.On("POST", "otacChallenges", 400, "{\"code\":\"api.otac_code_already_used\",\"message\":\"used\"}");
                // The resend needs only a 200 answer for Ok to be true.
                a.On("POST", "otacResends", 200, "1");
                var api = App.GetApi<AmProviderServicesApi>();

                var challenge = await api.OtacChallenges("AB12C");
                var resend = await api.OtacResends("AB12C");

                Assert.Equal("api.otac_code_already_used", challenge.ApiResponseCode);
                Assert.True(resend.Ok);
                Assert.Equal("{\"code\":\"AB12C\"}", a.Last("otacResends").Body);
            }
        }

        [Fact]
        public async Task ACallerWaitingForTheLoginUsesItsSession()
        {
            using (var a = new FakeServer())
            using (var b = new FakeServer())
            {
                Start(a, b);
                // The first login stores credentials so a later token read can log in again
                // without user input.
                Assert.True(await App.LoginAsync("ann", "secret"));
                App.ConnectionData = null;
                var arrived = new ManualResetEventSlim();
                // The slow answer signals when the first re-login reaches the server and then
                // holds it for 800 ms, so the second token read starts while the first login is
                // still in flight.
                b.On("POST", "/connections", request => { arrived.Set(); Thread.Sleep(800); return (200, Connection); });
                var events = new List<string>();
                App.ApplicationEvent += (sender, e) => events.Add(e.EventName);

                var first = Task.Run(() => App.AccessToken);
                // The 5-second bound keeps the test from hanging if no request arrives.
                arrived.Wait(5000);
                var second = Task.Run(() => App.AccessToken);

                // Both reads are expected to get the same token, and no ShowLogin event may be
                // raised while the first login is pending.
                Assert.Equal(new[] { "tok-1", "tok-1" }, await Task.WhenAll(first, second));
                Assert.DoesNotContain("ShowLogin", events);
            }
        }

        [Fact]
        public async Task StoredCredentialsLogInAgainAndTheTokenIsRefreshed()
        {
            using (var a = new FakeServer())
            using (var b = new FakeServer())
            {
                Start(a, b);
                // The refresh route answers tok-2 so a successful refresh shows on App.
                b.On("POST", "connections/refresh", 200, Connection.Replace("tok-1", "tok-2"));
                Assert.True(await App.LoginAsync("ann", "secret"));
                App.ConnectionData = null;

                Assert.True(await App.LoginAsync());
                // Two connection calls with the same body show the no-argument login reused the
                // stored name and password.
                Assert.Equal(2, Array.FindAll(b.Requests.ToArray(), r => r.Body == "{\"username\":\"ann\",\"password\":\"secret\"}").Length);

                Assert.True(await App.RefreshConnectionAsync());
                var refresh = b.Last("connections/refresh");
                // The refresh is expected to carry both current tokens in its query and the
                // current access token as Bearer.
                Assert.Equal("?accessToken=tok-1&refreshToken=ref-1", refresh.Query);
                Assert.Equal("Bearer tok-1", refresh.Authorization);
                Assert.Equal("tok-2", App.ConnectionData.Token.AccessToken);
            }
        }
    }
}
