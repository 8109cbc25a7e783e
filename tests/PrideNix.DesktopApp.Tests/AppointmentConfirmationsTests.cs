/*
 * Tests for the appointment confirmations plugin against a FakeServer that answers canned JSON and
 * records each request. Most tests call Start, run one api call or view-model step, then check the
 * recorded request and the result. Private members such as the list filter, the toast text builder
 * and the controller's property handler are reached by reflection or by name. Two tests use no
 * server: the toast text test and the settings test.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Plugins;
using PrideNix.DesktopApp.Core.Views.Tiles;
using PrideNix.DesktopApp.Plugins.AppointmentConfirmations;
using PrideNix.DesktopApp.Plugins.AppointmentConfirmations.Api;
using PrideNix.DesktopApp.Plugins.AppointmentConfirmations.Controllers;
using PrideNix.DesktopApp.Plugins.AppointmentConfirmations.Views.Controls;
using Xunit;

namespace PrideNix.DesktopApp.Tests
{
    public class AppointmentConfirmationsTests
    {
        /// <summary>
        /// Core's api on CorePlugin and the plugin's api and controller on its plugin, signed in.
        /// </summary>
        private static void Start(FakeServer server)
        {
            // The two plugins are composed before their apis and the controller are registered on
            // them, and sign-in comes last; the token "tok" is what the confirmation test later
            // finds as "Bearer tok".
            Seam.Compose(typeof(CorePlugin), typeof(AppointmentConfirmationsPlugin));
            Seam.Register<CorePlugin>(new IApi[] { new AmProviderServicesApi().At(server) });
            Seam.Register<AppointmentConfirmationsPlugin>(new IApi[] { new AmAppointmentConfirmationsApi().At(server) },
                new IController[] { AppointmentConfirmationsController.Instance });
            Seam.SignIn("tok");
        }

        [Fact]
        public async Task TheTabLoadsTheShownDayAndFiltersByConfirmation()
        {
            using (var server = new FakeServer())
            {
                // a1 is confirmed and a2 is not, so each filter setting below leaves a different
                // set of ids.
                server.On("GET", "schedule/fast", 200, "[{\"id\":\"a1\",\"personId\":\"p1\",\"confirmed\":true},{\"id\":\"a2\",\"personId\":\"p2\",\"confirmed\":false}]");
                Start(server);
                var vm = new AppointmentConfirmationsListControl.Vm();

                // Moving back one day from the view model's own date gives yesterday, which is why
                // the label is expected to read "Yesterday".
                vm.CurrentDateTime = vm.CurrentDateTime.AddDays(-1);
                var result = await Seam.App.GetApi<AmProviderServicesApi>().GetSchedulesFast(vm.CurrentDateTime, vm.CurrentDateTime, true);
                vm.AppointmentConfirmations = new ObservableCollection<AppointmentDto>(result.Data);

                var day = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd");
                var request = server.Last("schedule/fast");
                Assert.Contains("dateFrom=" + day, request.Query);
                Assert.Contains("dateTo=" + day, request.Query);
                // The expected "True" is capitalised, as bool.ToString writes it.
                Assert.Contains("withClientData=True", request.Query);
                Assert.Equal("Yesterday", vm.LabelA);
                var filter = typeof(AppointmentConfirmationsListControl.Vm).GetMethod("Filter", BindingFlags.Instance | BindingFlags.NonPublic);
                // Filter is non-public, so it is called by reflection on each row; the ids that
                // pass are joined in list order.
                Func<string> shown = () => string.Join(",", vm.AppointmentConfirmations.Where(a => (bool)filter.Invoke(vm, new object[] { a })).Select(a => a.Id));
                // With the default flags both rows pass.
                Assert.Equal("a1,a2", shown());
                vm.ShowConfirmedAppointments = true;
                Assert.Equal("a1", shown());
                vm.ShowConfirmedAppointments = false;
                Assert.Equal("a2", shown());
                // After ShowConfirmedAppointments was set to false, the test expects that clearing
                // ShowAllAppointments shows only a1.
                vm.ShowAllAppointments = false;
                Assert.Equal("a1", shown());
            }
        }

        [Fact]
        public async Task ARowAsksForItsClient()
        {
            using (var server = new FakeServer())
            {
                server.On("GET", "clients/p2", 200, "{\"id\":\"p2\"}");
                Start(server);
                var row = new AppointmentDto { Id = "a2", PersonId = "p2" };

                var patient = await Seam.App.GetApi<AmProviderServicesApi>().GetPatientAsync(row.PersonId, false);

                Assert.Equal("p2", patient.Data.Id);
                // Unlike the schedule query above, this assertion expects a lowercase "false".
                Assert.Contains("includePets=false", server.Last("clients/p2").Query);
            }
        }

        [Fact]
        public async Task AConfirmationNotificationIsFetchedByItsCommunicationId()
        {
            using (var server = new FakeServer())
            {
                server.On("GET", "confirmations/c-9", 200, "{\"appointmentId\":\"a-1\",\"communicationId\":\"c-9\",\"firstName\":\"Jane\",\"lastName\":\"Doe\",\"reason\":\"Checkup\"}");
                Start(server);
                // The Date is today at 09:30, written in the sortable "s" format, so the toast
                // text below has no day prefix.
                var notification = JsonConvert.DeserializeObject<Notification>(
                    "{\"Type\":\"AppointmentConfirmation\",\"NotificationId\":5,\"Data\":{\"AppointmentId\":\"a-1\",\"CommunicationId\":\"c-9\",\"FirstName\":\"Jane\",\"LastName\":\"Doe\",\"Date\":\"" + DateTime.Today.AddHours(9.5).ToString("s") + "\"}}");
                var message = notification.GetDataAs<IAppointmentConfirmation>();

                var response = await Seam.App.GetApi<AmAppointmentConfirmationsApi>().GetAppointmentFromCommunicationId(message.CommunicationId);

                // For today at 9.5 hours, "hh:mm tt" gives "09:30" plus the current culture's AM
                // designator, then "Doe, Jane CONFIRMED!".
                Assert.Equal($"{DateTime.Today.AddHours(9.5):hh:mm tt} Doe, Jane CONFIRMED!", ToastText(message));
                IAppointment appointment = response.Data;
                Assert.Equal("a-1", appointment.AppointmentId);
                Assert.Equal("Checkup", appointment.Reason);
                var request = server.Last("confirmations/c-9");
                // The request path carries the api's own prefix and version in front of
                // "confirmations/c-9".
                Assert.Equal("/amappointmentconfirmationsapi/v1/confirmations/c-9", request.Path);
                Assert.Equal("Bearer tok", request.Authorization);
            }
        }

        [Fact]
        public void TheToastTellsHowFarAwayTheAppointmentIs()
        {
            // Each appointment is at 14:00, a number of days from today; the toast builder picks
            // the prefix from that distance.
            Func<int, string> text = days => ToastText(new Plugins.AppointmentConfirmations.Models.Appointment { Date = DateTime.Today.AddDays(days).AddHours(14), FirstName = "Jane", LastName = "Doe" });
            var twoPm = $"{DateTime.Today.AddHours(14):hh:mm tt}";

            // One day ahead gives "Tomorrow"; eight days ahead gives "Next" plus the upper-case
            // weekday; nine days ahead gives the upper-case month name, the day number and a
            // comma.
            Assert.Equal($"Tomorrow {twoPm} Doe, Jane CONFIRMED!", text(1));
            Assert.Equal($"Next {DateTime.Today.AddDays(8).DayOfWeek.ToString().ToUpper()} {twoPm} Doe, Jane CONFIRMED!", text(8));
            var later = DateTime.Today.AddDays(9);
            Assert.Equal($"{later.ToString("MMMM").ToUpper()} {later.Day}, {twoPm} Doe, Jane CONFIRMED!", text(9));
        }

        [Fact]
        public async Task TheTileShowsTheConfirmationCountsOfCorePlugin()
        {
            using (var server = new FakeServer())
            {
                server.On("GET", "statistics/confirmationsCount", 200, "{\"totalFuture\":\"14\",\"totalToday\":\"3\"}");
                Start(server);
                var core = Seam.App.GetPlugin<CorePlugin>();
                var controller = AppointmentConfirmationsController.Instance;
                // A fresh Tile gives the controller somewhere to write TileText.
                controller.PluginMainTile = new Tile();
                // The controller's handler is subscribed by name, so refreshing core statistics
                // reaches it through PropertyChanged.
                core.PropertyChanged += (PropertyChangedEventHandler)Delegate.CreateDelegate(typeof(PropertyChangedEventHandler), controller, "Core_PropertyChanged");

                await core.RefreshStatisticsAsync();

                // totalFuture "14" goes in the size-30 span and totalToday "3" goes in the size-16
                // span with " Today".
                Assert.Equal("<span size='30'>14</span><br/><span size='16'>3 Today</span>", controller.PluginMainTile.TileText);
            }
        }

        [Fact]
        public void TheSettingsViewListsTheSettingsTheToastUses()
        {
            // Only composition is needed here; no server or sign-in is used.
            Seam.Compose(typeof(CorePlugin), typeof(AppointmentConfirmationsPlugin));
            var plugin = Seam.App.GetPlugin<AppointmentConfirmationsPlugin>();

            var settings = Assert.Single(plugin.Settings.GetNotificationSettings());

            // The single entry must be the same instance the plugin returns, not an equal copy.
            Assert.Same(plugin.GetConfirmationNotificationSettings(), settings);
            Assert.Equal("Confirmation Notification", settings.Label);
        }

        private static string ToastText(IAppointmentBase appointment)
        {
            // GetMessageForToastNotification is private and static, so it is invoked with a null
            // target and the appointment as its one argument.
            return (string)typeof(AppointmentConfirmationsController).GetMethod("GetMessageForToastNotification", BindingFlags.Static | BindingFlags.NonPublic)
                .Invoke(null, new object[] { appointment });
        }
    }
}
