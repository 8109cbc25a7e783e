/*
 * These tests cover the Core plugin's tabs and windows through the same API and view-model calls
 * the views make. Start creates a FakeServer, composes only the Core plugin, points each given API
 * at the server, registers them on CorePlugin and signs in; each test's using block disposes that
 * server. Query unescapes the last matching request's query string so expected values can be
 * written plainly. Settings tests use Restart to null the private static instances of singleton
 * stores, so the next access to Instance reloads what was saved to disk.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Local;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Plugins;
using PrideNix.DesktopApp.Core.Plugins.Notifications;
using PrideNix.DesktopApp.Core.Views.Controls;
using PrideNix.DesktopApp.Views.Controls;
using Xunit;

namespace PrideNix.DesktopApp.Tests
{
    /// <summary>
    /// The jobs of Core's own tabs and windows, through the calls their views make, with Core's
    /// parts registered on CorePlugin.
    /// </summary>
    public class CoreTabsTests
    {
        private static FakeServer Start(params ApiBase[] apis)
        {
            var server = new FakeServer();
            Seam.Compose(typeof(CorePlugin));
            // Each API is pointed at the server before it is registered, so every call it makes
            // lands on the fake.
            foreach (var api in apis) api.At(server);
            Seam.Register<CorePlugin>(apis);
            Seam.SignIn("tok");
            return server;
        }

        /// <summary>
        /// Unescaping lets date values with colons and quoted strings be compared as they read.
        /// </summary>
        private static string Query(FakeServer server, string path) => Uri.UnescapeDataString(server.Last(path).Query);

        [Fact]
        public async Task ClientSearchSuggestsNamesFindsClientsAndLoadsTheOneOpened()
        {
            using (var server = Start(new AmProviderServicesApi()))
            {
                server.On("GET", "clientnames/autocomplete", 200, "[\"Smith Ann\",\"Smith Bob\"]");
                server.On("GET", "/clients", 200, "[{\"id\":\"c-1\",\"name\":\"Smith Ann\"},{\"id\":\"c-2\",\"name\":\"Smith Bob\"}]");
                server.On("GET", "clients/c-2", 200, "{\"id\":\"c-2\",\"name\":\"Smith Bob\",\"cellPhone\":\"555\",\"NextReminderLabel\":\"Rabies 05/10\"}");
                var api = Seam.App.GetApi<AmProviderServicesApi>();

                var names = await api.GetPatientNamesAsync("smi");
                var found = await api.GetPatientsAsync("smith");
                var opened = await api.GetPatientAsync(found.Data[1].Id);

                Assert.Equal(new[] { "Smith Ann", "Smith Bob" }, names.Data);
                // Name suggestions are capped at 10 and searches at 100 clients.
                Assert.Equal("?searchQuery=smi&numberOfResults=10", Query(server, "clientnames/autocomplete"));
                Assert.Equal("?searchString=smith&nbClients=100", Query(server, "/clients"));
                // The header is built from the result count and the search string; here 2 patients
                // found for the search give the count 2.
                Assert.Equal("2 results found searching for \"smith\"", new ClientSearchControl.SearchResult { Patients = found.Data, SearchString = "smith" }.HeaderText);
                Assert.Equal("555", opened.Data.CellPhone);
                Assert.Equal(new[] { "c-2", "Rabies 05/10" }, new[] { opened.Data.Id, opened.Data.NextReminderLabel });
                Assert.Equal("/providerservices/v1/clients/c-2", server.Last("clients/c-2").Path);
                // Opening a client asks for no reminder or appointment events and no pets.
                Assert.Equal("?remindersEventFilter=None&appointmentsEventFilter=None&includePets=false", Query(server, "clients/c-2"));
                Assert.Equal("Bearer tok", server.Last("clients/c-2").Authorization);
            }
        }

        [Fact]
        public async Task AppointmentsAreReadForTheDayRangeOfAPage()
        {
            using (var server = Start(new AmAppointmentsApi()))
            {
                server.On("GET", "Schedule/fast", 200, "[{\"id\":\"a-1\",\"dateTime\":\"2024-05-09T09:30:00\",\"client\":\"Ann Lee\",\"clientId\":\"c-1\",\"pet\":\"Rex\"}]");

                // A negative day count is passed through unchanged, next to the start date taken
                // at midnight.
                var response = await Seam.App.GetApi<AmAppointmentsApi>().GetAppointmentsForNDays(new DateTime(2024, 5, 10), -6);

                Assert.Equal("/amphoneapi/Schedule/fast", server.Last("Schedule/fast").Path);
                Assert.Equal("?startDate=2024-05-10T00:00:00&numberOfDays=-6", Query(server, "Schedule/fast"));
                Assert.Equal("c-1", response.Data[0].ClientId);
                Assert.Equal(new DateTime(2024, 5, 9, 9, 30, 0), response.Data[0].DateTime);
                // Cast to Appointment, the same entry exposes its id and a PersonId, which the
                // test expects to come from clientId.
                var appointment = (Appointment)response.Data[0];
                Assert.Equal(new[] { "a-1", "c-1" }, new[] { appointment.Id, appointment.PersonId });
            }
        }

        [Fact]
        public async Task RecallsAreReadForTheWholeChosenDay()
        {
            using (var server = Start(new AmAppointmentsApi()))
            {
                server.On("GET", "Reminders", 200, "[{\"patientId\":\"p-1\",\"dueDate\":\"2024-05-10T00:00:00\",\"petName\":\"Rex\"}]");

                var response = await Seam.App.GetApi<AmAppointmentsApi>().GetListOfRecallsAsync(new DateTime(2024, 5, 10), true);

                // One chosen day becomes a range from midnight to 23:59 of that same day.
                Assert.Equal("?dateFrom=2024-05-10T00:00:00&dateTo=2024-05-10T23:59:00&withBlankProviders=true&withClientData=True&noRecipientsList=true", Query(server, "Reminders"));
                Assert.Equal("p-1", response.Data[0].PatientId);
            }
        }

        [Fact]
        public void RemindersTitleFollowsTheMarketOfTheAccount()
        {
            Seam.Compose(typeof(CorePlugin));
            Seam.SignIn();
            // The account's market is what the reminders title is chosen from.
            Seam.App.ConnectionData.Account = new Account() { Market = "VET" };
            var vm = new RecallsControl.Vm();
            var changed = new List<string>();
            vm.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            // Assigning Labels raises a change notification for RemindersLabel, so the title is
            // recomputed from the current market.
            Seam.App.Labels = new ExpandoObject();
            Assert.Equal("Reminders", vm.RemindersLabel);
            Assert.Contains("RemindersLabel", changed);

            Seam.App.ConnectionData.Account.Market = "DENTAL";
            Seam.App.Labels = new ExpandoObject();
            // Worked case: the market VET gives Reminders, and after switching to DENTAL and
            // reassigning the labels, the title reads Recalls.
            Assert.Equal("Recalls", vm.RemindersLabel);
        }

        [Fact]
        public async Task StatisticsFillTheCountsThatTheTilesShow()
        {
            using (var server = Start(new AmProviderServicesApi()))
            {
                server.On("GET", "statistics/appointmentsCount", 200, "{\"totalToday\":\"12\",\"remaining\":\"5\"}");
                server.On("GET", "statistics/clientsCount", 200, "{\"value\":\"340\"}");
                server.On("GET", "statistics/confirmationsCount", 200, "{\"totalFuture\":\"30\",\"totalToday\":\"4\"}");
                // The 7d and 1d entries of the per-period map fill the two online-request counts.
                server.On("GET", "statistics/olsRequests", 200, "{\"numberOfRequestsPerPeriod\":{\"7d\":\"9\",\"1d\":\"2\"}}");
                var plugin = Seam.App.GetPlugin<CorePlugin>();
                var changed = new List<string>();
                plugin.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

                await plugin.RefreshStatisticsAsync();

                Assert.Equal(new[] { "12", "5", "340", "30", "4", "9", "2" }, new[] { plugin.TotalAppointmentsToday, plugin.TotalAppointmentsRemaining,
                    plugin.NumberOfClients, plugin.TotalFutureConfirmations, plugin.TotalConfirmationsToday, plugin.NumberOfOlsRequests7d, plugin.NumberOfOlsRequests1d });
                // Seven change notifications were raised, one for each count property.
                Assert.Equal(7, changed.Count);
            }
        }

        [Fact]
        public async Task ACountWhoseCallFailsKeepsItsLastValueAndNoSessionAsksNothing()
        {
            using (var server = Start(new AmProviderServicesApi()))
            {
                server.On("GET", "statistics/appointmentsCount", 200, "{\"totalToday\":\"12\",\"remaining\":\"5\"}");
                server.On("GET", "statistics/clientsCount", 200, "{\"value\":\"340\"}");
                var plugin = Seam.App.GetPlugin<CorePlugin>();
                await plugin.RefreshStatisticsAsync();

                server.On("GET", "statistics/appointmentsCount", 200, "{\"totalToday\":\"13\",\"remaining\":\"4\"}");
                // The clients count now fails with a 500, while the appointments count changes.
                server.On("GET", "statistics/clientsCount", 500, "{}");
                await plugin.RefreshStatisticsAsync();
                Assert.Equal("13", plugin.TotalAppointmentsToday);
                // Worked case: the appointments count moves from 12 to 13, while the failed
                // clients count keeps its earlier 340.
                Assert.Equal("340", plugin.NumberOfClients);

                // With no connection data, the refresh is expected to send nothing, which the
                // unchanged request count checks.
                Seam.App.ConnectionData = null;
                var asked = server.Requests.Count;
                await plugin.RefreshStatisticsAsync();
                Assert.Equal(asked, server.Requests.Count);
            }
        }

        [Fact]
        public async Task FeedbackSendsTheStarsAndTheText()
        {
            using (var server = Start(new AmSendFeedbackApi()))
            {
                server.On("POST", "FeedBack/send", 200, "{}");

                var response = await Seam.App.GetApi<AmSendFeedbackApi>().SendFeedBack("Application", "Works well", 4);

                Assert.True(response.Ok);
                var request = server.Last("FeedBack/send");
                Assert.Equal("/amsendfeedbackapi/v1/FeedBack/send", request.Path);
                Assert.Equal("Bearer tok", request.Authorization);
                var body = JObject.Parse(request.Body);
                // The feedback body uses Pascal-cased field names, and the rating goes as a
                // number.
                Assert.Equal("Application", (string)body["Feature"]);
                Assert.Equal("Works well", (string)body["Text"]);
                Assert.Equal(4, (int)body["Rating"]);
            }
        }

        [Fact]
        public void SettingsAndNotificationSettingsAreReadBackAfterARestart()
        {
            Seam.Compose(typeof(CorePlugin));
            var general = new CorePluginSettingsControl.Vm() { MachineName = "front-desk", NotificationDuration = 25 };
            var settings = Seam.App.GetPlugin<CorePlugin>().Settings;
            settings.AddNotificationSettings("NewAppointment", "New appointment");
            var notification = settings.GetNotificationSettings("NewAppointment");
            notification.Sound = "Beep";
            notification.Position_Center = true;
            notification.WillRetrigger = false;
            // The save writes the notification settings so they can be read back after the store
            // is reset.
            PluginSettingsStore.Instance.Save();

            // Resetting both singletons makes the next reads come from disk rather than from
            // memory.
            Restart(typeof(AppSettings), typeof(PluginSettingsStore));

            Assert.Equal("front-desk", general.MachineName);
            Assert.Equal(25, general.NotificationDuration);
            var read = new PluginSettings(typeof(CorePlugin)).GetNotificationSettings("NewAppointment");
            // The settings read back are a new object, so the values must have been persisted
            // rather than shared in memory.
            Assert.NotSame(notification, read);
            // Setting Position_Center to true is what makes the read-back Position equal Center.
            Assert.Equal(new object[] { "New appointment", "Beep", NotificationPosition.Center, false }, new object[] { read.Label, read.Sound, read.Position, read.WillRetrigger });
        }

        [Fact]
        public void UnsettingAPositionThatIsNotTheChosenOneKeepsTheChoice()
        {
            var notification = new NotificationSettings() { Position = NotificationPosition.TopLeft };

            // Setting a position flag to true makes that position the chosen one.
            notification.Position_BottomLeft = true;
            // Clearing a flag that is not the current choice leaves the choice unchanged.
            notification.Position_TopLeft = false;
            Assert.Equal(NotificationPosition.BottomLeft, notification.Position);

            notification.Position_BottomLeft = false;
            // Clearing the flag of the chosen position falls back to BottomRight.
            Assert.Equal(NotificationPosition.BottomRight, notification.Position);
        }

        [Fact]
        public void PluginSettingsStartEmptyWhenTheDefaultFileHoldsNull()
        {
            Seam.Compose(typeof(CorePlugin));
            // The default settings file sits next to the store's assembly, and the user file sits
            // under application data.
            var defaultFile = new System.IO.FileInfo(typeof(PluginSettingsStore).Assembly.Location).Directory.FullName + "\\DesktopApp_PluginSettings.json";
            var userFile = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PrideNix/Data/DesktopApp_PluginSettings.json");
            // The user file is deleted so that the store reads the default file, which holds JSON
            // null.
            System.IO.File.Delete(userFile);
            System.IO.File.WriteAllText(defaultFile, "null");
            try
            {
                Restart(typeof(PluginSettingsStore));

                // Even when loaded from null, the store must accept a default setting and return
                // it.
                PluginSettingsStore.Instance.AddDefaultSetting(typeof(CorePlugin), "Active", true);
                Assert.True(PluginSettingsStore.Instance.GetPluginSetting<bool>(typeof(CorePlugin), "Active"));
            }
            finally
            {
                // Removing the file and resetting the store again lets later tests load the
                // settings normally.
                System.IO.File.Delete(defaultFile);
                Restart(typeof(PluginSettingsStore));
            }
        }

        [Fact]
        public async Task ChatPreferencesReadAndSendTheTextNotificationsFlag()
        {
            using (var server = Start(new AmProviderServicesApi()))
            {
                server.On("GET", "preferences/chat", 200, "{\"allowTextNotifications\":true,\"availability\":[]}");
                server.On("PUT", "preferences/chat", 200, "{}");
                var api = Seam.App.GetApi<AmProviderServicesApi>();

                var preferences = await api.GetChatPreferences("desk-1");
                // The preferences that were read are sent back unchanged, so the flag must survive
                // the round trip into the PUT body.
                await api.PutChatPreferences("desk-1", preferences.Data);

                Assert.True(preferences.Data.AllowTextNotifications);
                Assert.True((bool)JObject.Parse(server.Last("preferences/chat").Body)["allowTextNotifications"]);
            }
        }

        [Fact]
        public void AnApplicationEventWithNoHandlerSubscribedIsDropped()
        {
            Seam.Compose(typeof(CorePlugin));

            // No handler is subscribed; the test passes as long as firing the event throws
            // nothing.
            Seam.App.FireApplicationEvent(this, new ApplicationEventArgs("ApplicationTick"));
        }

        private static void Restart(params Type[] singletons)
        {
            foreach (var type in singletons)
                type.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }

        [Fact]
        public async Task InstantVirtualVisitIsBuiltForTheClientAndPet()
        {
            using (var server = Start(new AmProviderServicesApi()))
            {
                server.On("POST", "instantVirtualVisits", 200, "{\"result\":{\"virtualVisitUrl\":\"https://visit.example/v-1\"}}");
                var payload = new VirtualVisitPayload() { id = "c-1", name = "Lee", petInfo = new VirtualVisitPetInfo() { id = "p-2", Name = "Rex" } };

                // The client id and pet id go into the query, and the payload goes as the JSON
                // body.
                var response = await Seam.App.GetApi<AmProviderServicesApi>().BuildInstantVirtualVisit("c-1", "p-2", payload);

                // The response data is read as nested string-keyed dictionaries to reach the visit
                // URL inside result.
                var result = (IDictionary<string, object>)((IDictionary<string, object>)response.Data)["result"];
                Assert.Equal("https://visit.example/v-1", result["virtualVisitUrl"] as string);
                Assert.Equal("?clientId=c-1&petId=p-2", Query(server, "instantVirtualVisits"));
                var body = JObject.Parse(server.Last("instantVirtualVisits").Body);
                Assert.Equal("Lee", (string)body["name"]);
                // The body keeps the payload's lower-case field names, including the nested pet
                // id.
                Assert.Equal("p-2", (string)body["petInfo"]["id"]);
            }
        }
    }
}
