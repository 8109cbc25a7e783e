/*
 * Tests two appointment request plugins, the integrated one from the normal reference and the
 * other from the assembly referenced under the ols alias. That assembly's api has the same full
 * type name as the integrated api, so the aliases below name its types. Each Join composes Core
 * with one plugin, registers that plugin's api on a fake server, signs in with a fixed token and
 * fetches the api back from App. The tests cover the request list query and row mapping, the
 * new-request toast, the tile counts and the virtual visit button. They also cover the list
 * filters, the minute picker, the four request actions and the reminder timing.
 */
extern alias ols;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Plugins;
using PrideNix.DesktopApp.Core.Plugins.Notifications;
using PrideNix.DesktopApp.Core.Views.Tiles;
using PrideNix.DesktopApp.Plugins.IntegratedOlsAppointments;
using PrideNix.DesktopApp.Plugins.IntegratedOlsAppointments.Api;
using PrideNix.DesktopApp.Plugins.IntegratedOlsAppointments.Controllers;
using PrideNix.DesktopApp.Plugins.IntegratedOlsAppointments.Models;
using PrideNix.DesktopApp.Views;
using Xunit;
using OlsApi = ols::PrideNix.DesktopApp.Plugins.IntegratedOlsAppointments.Api.AmIntegratedAppointmentRequestsApi;
using OlsDatePickVm = ols::PrideNix.DesktopApp.Views.DatePickWindow.Vm;
using OlsListVm = ols::PrideNix.DesktopApp.Plugins.OlsAppointments.Views.Controls.OlsAppointmentListControl.Vm;
using OlsPlugin = ols::PrideNix.DesktopApp.Plugins.OlsAppointments.OlsAppointmentsPlugin;
using OlsSettings = ols::PrideNix.DesktopApp.Plugins.OlsAppointments.OlsAppointmentsPluginSettings;

namespace PrideNix.DesktopApp.Tests
{
    public class IntegratedOlsAppointmentsTests
    {
        /// <summary>
        /// Returns the api as App resolves it after registration, so calls go through the
        /// registered instance.
        /// </summary>
        private static AmIntegratedAppointmentRequestsApi Join(FakeServer server)
        {
            Seam.Compose(typeof(CorePlugin), typeof(IntegratedOlsAppointmentsPlugin));
            Seam.Register<IntegratedOlsAppointmentsPlugin>(new IApi[] { new AmIntegratedAppointmentRequestsApi().At(server) });
            Seam.SignIn("ols");
            return Seam.App.GetApi<AmIntegratedAppointmentRequestsApi>();
        }

        [Fact]
        public async Task TheTabAsksForTheRequestedPageOfAllRequests()
        {
            using (var server = new FakeServer())
            {
                // One row with distinct id and appointmentRequestId values so each mapping can be
                // checked, and a replyDate holding the default date value.
                server.On("GET", "appointmentRequests", 200, "[{\"id\":\"a-1\",\"appointmentRequestId\":\"r-1\",\"firstName\":\"Ann\"," +
                    "\"clientData\":{\"id\":\"c-1\"},\"replyDate\":\"0001-01-01T00:00:00\"}]");
                var api = Join(server);

                // Page 2, all events, with client data, 100 per page; each argument is expected in
                // the query below, the flag as True since bool formats that way.
                var page = await api.GetAppointmentRequests(2, AmIntegratedAppointmentRequestsApi.EventFilter.All, true, 100);

                var request = server.Last("appointmentRequests");
                Assert.Equal("/amappointmentrequestsapi/v1/appointmentRequests", request.Path);
                Assert.Equal("Bearer ols", request.Authorization);
                Assert.Contains("eventFilter=All", request.Query);
                Assert.Contains("pageNumber=2", request.Query);
                Assert.Contains("nbAppointments=100", request.Query);
                Assert.Contains("withClientData=True", request.Query);
                var row = Assert.Single(page.Data);
                // The JSON id maps to AppointmentId, kept apart from AppointmentRequestId.
                Assert.Equal("a-1", row.AppointmentId);
                Assert.Equal("r-1", row.AppointmentRequestId);
                Assert.Equal("c-1", row.ClientData.Id);
                // A replyDate equal to the default DateTime is expected to come back as null.
                Assert.Null(row.ReplyDate);
            }
        }

        [Fact]
        public async Task ANewRequestToastOpensTheRequestItNames()
        {
            using (var server = new FakeServer())
            {
                server.On("GET", "appointmentRequests/r-9", 200, "{\"id\":\"a-9\",\"firstName\":\"Bob\"}");
                var api = Join(server);
                // Settings and the private handler are read first to check the toast would be
                // shown for this notification at all.
                var settings = Seam.App.GetPlugin<IntegratedOlsAppointmentsPlugin>().GetOlsAppointmentNotificationSettings();
                var handler = typeof(IntegratedOlsAppointmentsController).GetMethod("NotificationEvent_MessageReceived", BindingFlags.Instance | BindingFlags.NonPublic);
                var notification = JsonConvert.DeserializeObject<Notification>(
                    "{\"Type\":\"NewOlsAppointment\",\"NotificationId\":4,\"Data\":{\"AppointmentRequestId\":\"r-9\",\"Date\":\"2024-03-05T14:30:00\"}}");

                Assert.True(settings.Active);
                // Any corner is accepted; the test does not fix which one.
                Assert.Contains(settings.Position, new[] { NotificationPosition.TopLeft, NotificationPosition.TopRight, NotificationPosition.BottomLeft, NotificationPosition.BottomRight });
                Assert.True(NotificationEventFilterAttribute.CheckFilter(handler, notification));
                // The same handler's filter is expected to reject a text message notification.
                Assert.False(NotificationEventFilterAttribute.CheckFilter(handler, new Notification { Type = NotificationType.TextMessage }));
                // The request id in the notification's data is what the toast is expected to open.
                var requestId = notification.GetDataAs<INewOlsAppointment>().AppointmentRequestId;
                var answer = await api.GetAppointmentRequestFromApptId(requestId);

                Assert.True(answer.Ok);
                Assert.Equal("Bob", answer.Data.FirstName);
                // Fetching the request is expected to be a GET on its id.
                Assert.Equal("GET", server.Last("appointmentRequests/r-9").Method);
            }
        }

        [Fact]
        public async Task TheTileShowsTheRecentAndTodayRequestCounts()
        {
            using (var server = new FakeServer())
            {
                // The counts come from the Core statistics route: 7d is shown as the recent count
                // and 1d as today's count.
                server.On("GET", "statistics/olsRequests", 200, "{\"numberOfRequestsPerPeriod\":{\"7d\":\"12\",\"1d\":\"3\"}}");
                Seam.Compose(typeof(CorePlugin), typeof(IntegratedOlsAppointmentsPlugin));
                // Only Core's api is on the fake server; Register returns the Core plugin, whose
                // PropertyChanged gets the controller's handler below.
                var core = Seam.Register<CorePlugin>(new IApi[] { new AmProviderServicesApi().At(server) });
                Seam.SignIn();
                var controller = IntegratedOlsAppointmentsController.Instance;
                // The controller is shared, so it is given a fresh tile for the handler to write
                // into.
                controller.PluginMainTile = new Tile();
                // Binding Core_PropertyChanged by name lets the test attach the controller's
                // handler to this Core plugin and detach it afterwards.
                var onCounts = (PropertyChangedEventHandler)Delegate.CreateDelegate(typeof(PropertyChangedEventHandler), controller, "Core_PropertyChanged");
                core.PropertyChanged += onCounts;
                try
                {
                    // Refreshing statistics is expected to raise the change that makes the handler
                    // rewrite the tile.
                    await core.RefreshStatisticsAsync();
                }
                finally
                {
                    core.PropertyChanged -= onCounts;
                }

                // Worked through: 7d of 12 becomes the size-30 12 Recent line and 1d of 3 the
                // size-16 3 Today line.
                Assert.Equal("<span size='30'>12 Recent</span><br/><span size='16'>3 Today</span>", controller.PluginMainTile.TileText);
            }
        }

        [Fact]
        public void TheVirtualVisitButtonFollowsTheRequestShown()
        {
            // Market is shared App state, so it is restored in finally.
            var market = Seam.App.Market;
            Seam.App.Market = "VET";
            try
            {
                var vm = new IntegratedOlsAppointmentDetailWindow.Vm();
                var raised = new List<string>();
                vm.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

                // With the VET market, a client id and no reply action, the button is expected to
                // show, and setting Appointment is expected to raise a change for it.
                vm.Appointment = new OlsAppointment { PersonId = "c-1" };
                Assert.Contains("IsVirtualVisitVisible", raised);
                Assert.Equal(Visibility.Visible, vm.IsVirtualVisitVisible);

                // A confirmed request, and below an id of only whitespace, are each expected to
                // hide the button.
                vm.Appointment = new OlsAppointment { PersonId = "c-1", ReplyAction = "Confirmed" };
                Assert.Equal(Visibility.Collapsed, vm.IsVirtualVisitVisible);
                vm.Appointment = new OlsAppointment { PersonId = " " };
                Assert.Equal(Visibility.Collapsed, vm.IsVirtualVisitVisible);
            }
            finally
            {
                Seam.App.Market = market;
            }
        }
    }

    public class OlsAppointmentsTests
    {
        /// <summary>
        /// The api type here comes from the aliased assembly.
        /// </summary>
        private static OlsApi Join(FakeServer server)
        {
            Seam.Compose(typeof(CorePlugin), typeof(OlsPlugin));
            Seam.Register<OlsPlugin>(new IApi[] { new OlsApi().At(server) });
            Seam.SignIn("ols");
            return Seam.App.GetApi<OlsApi>();
        }

        [Fact]
        public void EachFilterToggleLeavesOneFilterOnAndReloadsFromPageOne()
        {
            // Starting on page 3 makes the expected return to page 1 visible.
            var vm = new OlsListVm { PageNumber = 3 };
            var reloads = 0;
            // FetchNext is counted as the reload signal.
            vm.FetchNext += (s, e) => reloads++;

            vm.ShowAllAppointments = true;
            Assert.Equal((true, false, false, 1), (vm.ShowAllAppointments, vm.ShowConfirmedAppointments, vm.ShowUnconfirmedAppointments, vm.PageNumber));
            // Turning All off is expected to turn Confirmed on, and turning Confirmed off to turn
            // Unconfirmed on, so one filter stays on after each step.
            vm.ShowAllAppointments = false;
            Assert.Equal((false, true, false), (vm.ShowAllAppointments, vm.ShowConfirmedAppointments, vm.ShowUnconfirmedAppointments));
            vm.ShowConfirmedAppointments = false;
            Assert.Equal((false, false, true), (vm.ShowAllAppointments, vm.ShowConfirmedAppointments, vm.ShowUnconfirmedAppointments));
            // Three toggles, three reloads.
            Assert.Equal(3, reloads);
        }

        [Fact]
        public void ThePickedMinuteWrapsWithinTheHour()
        {
            // 60 is one past the last minute and -1 one before the first; both are expected to
            // wrap to the other end.
            var vm = new OlsDatePickVm { Minute = 60 };
            Assert.Equal(0, vm.Minute);
            vm.Minute = -1;
            Assert.Equal(59, vm.Minute);
        }

        [Fact]
        public async Task TheRequestActionsPostToTheRequest()
        {
            using (var server = new FakeServer())
            {
                // Each action posts to its own path under request r-5 and gets a JSON string back.
                foreach (var action in new[] { "confirm", "reply", "reschedule", "archive" })
                    server.On("POST", "appointmentRequests/r-5/" + action, 200, "\"ok\"");
                var api = Join(server);

                Assert.True((await api.Confirm("r-5", "See you", "desk-1")).Ok);
                Assert.True((await api.Reply("r-5", "Call us", "desk-1", true)).Ok);
                Assert.True((await api.Reschedule("r-5", new DateTime(2024, 3, 5, 14, 30, 0), "desk-1")).Ok);
                Assert.True((await api.Archive("r-5", "desk-1")).Ok);

                // The space in the message is expected percent-encoded as %20.
                Assert.Contains("message=See%20you", server.Last("/confirm").Query);
                Assert.Contains("host=desk-1", server.Last("/confirm").Query);
                // The SMS flag is expected in bool formatting, True.
                Assert.Contains("sendBySms=True", server.Last("/reply").Query);
                // Only the presence of proposedDate is checked, not how the date is formatted.
                Assert.Contains("proposedDate=", server.Last("/reschedule").Query);
                Assert.Contains("host=desk-1", server.Last("/archive").Query);
                // Every recorded call, including any that missed a route, must be a POST.
                Assert.All(server.Requests, r => Assert.Equal("POST", r.Method));
            }
        }

        [Fact]
        public async Task TheReminderAsksForUnansweredRequestsAtMostEveryTenMinutes()
        {
            using (var server = new FakeServer())
            {
                server.On("GET", "appointmentRequests", 200, "[{\"id\":\"a-1\"}]");
                Join(server);
                var plugin = Seam.App.GetPlugin<OlsPlugin>();
                var settings = (OlsSettings)plugin.Settings;
                // lastCheck is private; setting it 11 minutes back moves the last check past the
                // ten-minute spacing without waiting.
                var lastCheck = typeof(OlsPlugin).GetField("lastCheck", BindingFlags.Instance | BindingFlags.NonPublic);
                // Each tick raises the ApplicationTick event on App, which the plugin's check is
                // expected to run from.
                Action tick = () => Seam.App.FireApplicationEvent(this, new ApplicationEventArgs("ApplicationTick"));

                // The four ticks together may lead to only one request: this first tick, the tick
                // with warnings off and the tick right after the check are each expected to send
                // none.
                tick();
                lastCheck.SetValue(plugin, DateTime.Now.AddMinutes(-11));
                // With WarnUnconfirmed off an overdue tick is expected to ask for nothing; the
                // setting is restored in finally because it belongs to the shared plugin.
                settings.WarnUnconfirmed = false;
                try
                {
                    tick();
                }
                finally
                {
                    settings.WarnUnconfirmed = true;
                }
                lastCheck.SetValue(plugin, DateTime.Now.AddMinutes(-11));
                tick();
                // The request goes out asynchronously, so the loop polls for up to five seconds,
                // 50 times 100 ms.
                for (var i = 0; i < 50 && server.Last("appointmentRequests") == null; i++) await Task.Delay(100);
                // The check just ran, so this tick falls inside the ten minutes; the 300 ms wait
                // gives any extra request time to arrive before counting.
                tick();
                await Task.Delay(300);

                var request = Assert.Single(server.Requests);
                // The reminder is expected to ask for requests not acted upon, first page, ten at
                // a time.
                Assert.Contains("eventFilter=NotActedUpon", request.Query);
                Assert.Contains("pageNumber=1", request.Query);
                Assert.Contains("nbAppointments=10", request.Query);
            }
        }
    }
}
