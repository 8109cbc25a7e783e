/*
 * Checks the patient-preferences plugin starting from a received notification. JSON is
 * deserialized into a Notification, and its Data is wrapped in a PatientPreferenceChange. That
 * change is then read directly, given to the window's view model, or used to fetch the person
 * through the provider-services API. Plugin tests call Seam.Compose first, and the API test also
 * signs in so its request carries a bearer token.
 */
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Plugins;
using PrideNix.DesktopApp.Plugins.PatientPreferences;
using PrideNix.DesktopApp.Plugins.PatientPreferences.Models;
using PrideNix.DesktopApp.Views;
using Xunit;

namespace PrideNix.DesktopApp.Tests
{
    public class PatientPreferencesTests
    {
        /// <summary>
        /// Builds a preferences notification whose Changes array is the given JSON text spliced in
        /// verbatim. An empty string gives an empty array, and a literal null element can be passed
        /// in.
        /// </summary>
        private static Notification Received(string changes)
        {
            return JsonConvert.DeserializeObject<Notification>(
                "{\"Type\":\"PreferencesChangeNotification\",\"NotificationId\":5,\"Data\":{\"PersonId\":\"p-9\",\"FirstName\":\"Jane\",\"LastName\":\"Doe\",\"Changes\":[" + changes + "]}}");
        }

        [Fact]
        public void APreferencesNotificationGivesItsChangesAndItsToastSettings()
        {
            Seam.Compose(typeof(CorePlugin), typeof(PatientPreferencesPlugin));
            var notification = Received("{\"Property\":\"Email\",\"OriginalValue\":\"a@b\",\"NewValue\":\"c@d\"},null,{\"Property\":\"Sms\",\"NewValue\":\"Accept\"}");

            var change = new PatientPreferenceChange(notification.Data);

            Assert.Equal(new[] { "p-9", "Jane", "Doe" }, new[] { change.PersonId, change.FirstName, change.LastName });
            // The null array element yields no entry, and a missing OriginalValue adds nothing to
            // the joined string, so exactly two changes remain.
            Assert.Equal(new[] { "Email:a@b>c@d", "Sms:>Accept" }, change.Changes.Select(c => c.Property + ":" + c.OriginalValue + ">" + c.NewValue));
            var settings = Seam.App.GetPlugin<PatientPreferencesPlugin>().PatientPreferencesNotificationSettings();
            Assert.Equal("Patient Preference", settings.Label);
        }

        [Fact]
        public void TheWindowGroupsAcceptAnswersAndListsTheOtherChanges()
        {
            var change = new PatientPreferenceChange(Received(
                "{\"Property\":\"Sms\",\"NewValue\":\"Accept\"},{\"Property\":\"Email\",\"NewValue\":\"Do Not Accept\"}," +
                "{\"Property\":\"Calls\",\"NewValue\":\"Accept\"},{\"Property\":\"Phone\",\"OriginalValue\":\" \",\"NewValue\":\"555\"}").Data);
            var vm = new PatientPreferencesWindow.Vm();

            vm.PatientPreference = change;

            // Changes whose new value is Accept or Do Not Accept are grouped by that answer, in
            // the order each answer first appears, with their properties joined by comma and
            // space.
            Assert.Equal(new[] { "Accept: Sms, Calls", "Do Not Accept: Email" }, vm.GroupChanges.Select(g => g.Change + ": " + g.StrProperties));
            // SimpleChanges holds the same grouped properties in a different order, Calls before
            // Sms. The Phone change goes to Changes, where its blank original value is shown as
            // placeholder text.
            Assert.Equal(new[] { "Calls", "Sms", "Email" }, vm.SimpleChanges.Select(c => c.Property));
            var other = Assert.Single(vm.Changes);
            Assert.Equal("Phone:(none entered)>555", other.Property + ":" + other.OriginalValue + ">" + other.NewValue);
            Assert.Equal("Doe, Jane Preferences Change", vm.WindowHeader);
        }

        [Fact]
        public async Task OpenPatientFetchesThePersonOfTheChange()
        {
            using (var server = new FakeServer())
            {
                server.On("GET", "clients/p-9", 200, "{\"id\":\"p-9\",\"firstName\":\"Jane\"}");
                Seam.Compose(typeof(CorePlugin), typeof(PatientPreferencesPlugin));
                Seam.Register<CorePlugin>(new IApi[] { new AmProviderServicesApi().At(server) });
                Seam.SignIn("t-6");
                // An empty Changes array is enough here, since only the person id is used.
                var change = new PatientPreferenceChange(Received("").Data);

                var ret = await Seam.App.GetApi<AmProviderServicesApi>().GetPatientAsync(change.PersonId);

                Assert.True(ret.Ok);
                Assert.Equal("Jane", ret.Data.FirstName);
                Assert.Equal("Bearer t-6", server.Last("clients/p-9").Authorization);
            }
        }
    }
}
