/*
 * Checks the refills plugin's API and notification settings against a FakeServer. Start composes
 * the core and refills plugins, points a RefillsApi at the server, registers it on the plugin and
 * signs in, so each request carries the bearer token. One test pages the refill list. The other
 * reads an RxRefill notification's data as IRefill and fetches that refill by its id.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Plugins;
using PrideNix.DesktopApp.Core.Plugins.Notifications;
using PrideNix.DesktopApp.Plugins.Refills;
using PrideNix.DesktopApp.Plugins.Refills.Api;
using PrideNix.DesktopApp.Plugins.Refills.Models;
using Xunit;

namespace PrideNix.DesktopApp.Tests
{
    public class RefillsTests
    {
        /// <summary>
        /// One refill is shared by the list response, the single-refill response and the
        /// notification data, so all three are checked against the same values. RxQuantity is
        /// fractional and is read as a decimal.
        /// </summary>
        private const string RefillJson = "{\"RefillId\":\"42\",\"ClientName\":\"Ann Lee\",\"PetName\":\"Rex\",\"RxDescription\":\"Amoxicillin\",\"RxQuantity\":2.5,\"PersonId\":\"p-1\"}";

        private static RefillsApi Start(FakeServer server)
        {
            Seam.Compose(typeof(CorePlugin), typeof(RefillsPlugin));
            var api = new RefillsApi().At(server);
            Seam.Register<RefillsPlugin>(new IApi[] { api });
            Seam.SignIn("t-7");
            return api;
        }

        [Fact]
        public async Task TheRefillsTabListsTheRefillRequests()
        {
            using (var server = new FakeServer())
            {
                server.On("GET", "Prescriptions/refills", 200, "[" + RefillJson + "]");
                Start(server);

                var response = await Seam.App.GetApi<RefillsApi>().GetRefills(2);

                Assert.True(response.Ok);
                var refill = Assert.Single(response.Data);
                Assert.Equal("Amoxicillin", refill.RxDescription);
                Assert.Equal(2.5m, refill.RxQuantity);
                var request = server.Last("Prescriptions/refills");
                // The API's prescriptionsapi path is kept by At, which changes only the scheme,
                // host and port.
                Assert.Equal("/prescriptionsapi/Prescriptions/refills", request.Path);
                Assert.Contains("PageNumber=2", request.Query);
                Assert.Equal("Bearer t-7", request.Authorization);
            }
        }

        [Fact]
        public async Task ARefillNotificationFetchesItsRefillForTheDetailWindow()
        {
            using (var server = new FakeServer())
            {
                server.On("GET", "Prescriptions/refills/42", 200, RefillJson);
                var api = Start(server);
                var notification = JsonConvert.DeserializeObject<Notification>("{\"Type\":\"RxRefill\",\"NotificationId\":3,\"Data\":" + RefillJson + "}");

                var message = notification.GetDataAs<IRefill>();
                var response = await api.GetRefill(message.RefillId);

                Assert.Equal(2.5m, message.RxQuantity);
                Assert.True(response.Ok);
                Assert.Equal("Rex", response.Data.PetName);
                var settings = Seam.App.GetPlugin<RefillsPlugin>().GetRefillNotificationSettings();
                Assert.Equal("Refill Notification", settings.Label);
                // The notification settings come from the plugin itself and need no server. The
                // label and the top-right position are checked.
                Assert.Equal(NotificationPosition.TopRight, settings.Position);
            }
        }
    }
}
