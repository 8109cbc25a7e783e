/*
 * Follows one plugin's eligible-appointment notification from filter to client lookup. The
 * notification has to pass the filter on the controller's private handler, and its data has to
 * read through IMeldaniaData. The client request it leads to must reach the fake server with the
 * signed-in token and pets included. The test also checks the plugin's notification position and
 * the one setting its settings control lists.
 */
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Plugins;
using PrideNix.DesktopApp.Core.Plugins.Notifications;
using PrideNix.DesktopApp.Plugins.Meldania;
using PrideNix.DesktopApp.Plugins.Meldania.Controllers;
using PrideNix.DesktopApp.Plugins.Meldania.Models;
using PrideNix.DesktopApp.Plugins.Meldania.Views.Controls;
using Xunit;

namespace PrideNix.DesktopApp.Tests
{
    public class MeldaniaTests
    {
        [Fact]
        public async Task AnEligibleAppointmentNotificationReachesTheControllerAndItsClickAsksForTheClient()
        {
            using (var server = new FakeServer())
            {
                server.On("GET", "clients/p-3", 200, "{\"id\":\"p-3\"}");
                // Both plugins are composed; the Core api is registered on the fake server, while
                // the plugin gets only its controller and no apis.
                Seam.Compose(typeof(CorePlugin), typeof(MeldaniaPlugin));
                Seam.Register<CorePlugin>(new IApi[] { new AmProviderServicesApi().At(server) });
                Seam.Register<MeldaniaPlugin>(new IApi[0], new IController[] { MeldaniaController.Instance });
                Seam.SignIn("t-9");
                var notification = JsonConvert.DeserializeObject<Notification>("{\"Type\":\"MeldaniaEligibleAppointmentNotification\",\"NotificationId\":6,\"Data\":{\"PersonId\":\"p-3\",\"PetName\":\"Rex\",\"IsSpayedOrNeutered\":true}}");
                // The handler is private, so it is fetched by reflection for CheckFilter below.
                var handler = typeof(MeldaniaController).GetMethod("NotificationEvent_MessageReceived", BindingFlags.Instance | BindingFlags.NonPublic);

                var message = notification.GetDataAs<IMeldaniaData>();
                // Passing true is expected to add includePets=true to the client request's query.
                var client = await Seam.App.GetApi<AmProviderServicesApi>().GetPatientAsync(message.PersonId, true);

                Assert.True(NotificationEventFilterAttribute.CheckFilter(handler, notification));
                Assert.True(message.IsSpayedOrNeutered);
                Assert.Equal("p-3", client.Data.Id);
                var request = server.Last("clients/p-3");
                Assert.Equal("Bearer t-9", request.Authorization);
                Assert.Contains("includePets=true", request.Query);
                // The plugin's notification settings are expected to place its toasts at TopRight.
                Assert.Equal(NotificationPosition.TopRight, Seam.App.GetPlugin<MeldaniaPlugin>().GetMeldaniaNotificationSettings().Position);
                // The settings control is expected to list exactly one notification setting, with
                // this label.
                Assert.Equal("Meldania Notification", Assert.Single(new PluginSettingsControl.Vm(null).NotificationSettings).Label);
            }
        }
    }
}
