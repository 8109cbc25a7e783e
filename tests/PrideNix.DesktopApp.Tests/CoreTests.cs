/*
 * Exercises core pieces one test class at a time: ObjectCaster presenting dictionaries and plain
 * objects through interfaces, the provider services api against a FakeServer, settings read back
 * after their singletons are dropped, and a host check on a name that cannot resolve. The api
 * tests set up shared state in a fixed order. First Seam.Compose gets the plugin types, then At
 * points the api at the fake server, then Seam.Register takes that api, and last comes
 * Seam.SignIn. The requests are then expected to carry the SignIn token as a Bearer header.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Local;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Plugins;
using PrideNix.DesktopApp.Core.Utils;
using Xunit;

namespace PrideNix.DesktopApp.Tests
{
    public class ObjectCasterTests
    {
        [Fact]
        public void NotificationDataIsReadThroughItsInterface()
        {
            // Data arrives as a JSON object inside the notification; the dictionary cast at the
            // end of this test shows it is held as a string-keyed dictionary, so interface reads
            // and writes go to its entries.
            var notification = JsonConvert.DeserializeObject<Notification>(
                "{\"Type\":\"TextMessage\",\"NotificationId\":7,\"Data\":{\"CommunicationId\":\"c-1\",\"FirstName\":\"Ann\",\"LastName\":\"Lee\",\"Message\":\"Hi\"}}");

            // The Type value picks which interface the data is presented through; here it is
            // expected to be ITextMessage.
            var message = (ITextMessage)notification.GetInterfaceByNotificationType();

            Assert.Equal("c-1", message.CommunicationId);
            Assert.Equal("Ann", message.FirstName);
            // Direction is absent from the JSON, so the interface is expected to read null for it
            // instead of throwing.
            Assert.Null(message.Direction);
            message.Direction = "In";
            // The write through the interface is expected to land in the same dictionary the
            // notification holds, under the property's name.
            Assert.Equal("In", ((IDictionary<string, object>)notification.Data)["Direction"]);
        }

        [Fact]
        public void PlainObjectIsPresentedAsAnInterfaceItDoesNotDeclare()
        {
            // MessageProvider is not declared as an IGreetingProvider, yet As returns an object of
            // that interface type whose GetMe call is expected to reach the wrapped object and
            // give ME22 for 22.
            IGreetingProvider greeter = ObjectCaster.As<IGreetingProvider>(new MessageProvider());

            Assert.Equal("ME22", greeter.GetMe(22));
            // The cast above succeeded, so the missing member only shows when Greet is called, as
            // a MissingMemberException.
            Assert.Throws<System.MissingMemberException>(() => greeter.Greet("x"));
        }

        [Fact]
        public void NestedDataAndListsTakeTheDeclaredTypes()
        {
            // Json.NET reads this into an ExpandoObject whose number is a long, whose nested
            // object is another ExpandoObject and whose array is a list of objects, so each
            // property checked below needs converting to the interface's declared type.
            dynamic data = JsonConvert.DeserializeObject<ExpandoObject>("{\"Count\":3,\"Inner\":{\"Name\":\"n\"},\"Names\":[\"a\",\"b\"]}");

            // Casting to object makes this an ordinary call to As with a static result type
            // instead of a dynamically bound call returning dynamic.
            var outer = ObjectCaster.As<IOuter>((object)data);

            Assert.Equal(3, outer.Count);
            Assert.Equal("n", outer.Inner.Name);
            Assert.Equal(new List<string> { "a", "b" }, outer.Names);
        }

        /// <summary>
        /// Target shapes for the conversion test: an int, a nested interface and a typed list.
        /// </summary>
        public interface IInner { string Name { get; } }
        public interface IOuter { int Count { get; } IInner Inner { get; } List<string> Names { get; } }
    }

    public class ApiCallTests
    {
        [Fact]
        public async Task AnApiCallSendsTheBearerTokenAndMapsTheAnswer()
        {
            // Each api test gets its own server on its own port, shut down when the using block
            // ends.
            using (var server = new FakeServer())
            {
                server.On("GET", "statistics/appointmentsCount", 200, "{\"totalToday\":\"12\",\"remaining\":\"5\"}");
                Seam.Compose(typeof(CorePlugin));
                // The path asserted below shows the api puts its own providerservices/v1 prefix in
                // front of the route when aimed at the fake server.
                var api = new AmProviderServicesApi().At(server);
                Seam.Register<CorePlugin>(new IApi[] { api });
                // The token given here is the one the request is expected to carry as Bearer abc.
                Seam.SignIn("abc");

                var response = await api.GetAppointmentStatistics();

                Assert.True(response.Ok);
                Assert.Equal("12", response.Data.totalToday);
                Assert.Equal("5", response.Data.remaining);
                // Last returns the most recent recorded request whose path ends with this route.
                var request = server.Last("statistics/appointmentsCount");
                Assert.Equal("/providerservices/v1/statistics/appointmentsCount", request.Path);
                Assert.Equal("Bearer abc", request.Authorization);
            }
        }

        [Fact]
        public async Task AnErrorStatusIsNotOk()
        {
            const int status = 401;
            using (var server = new FakeServer())
            {
                server.On("GET", "statistics/clientsCount", status, "{}");
                Seam.Compose(typeof(CorePlugin));
                var api = new AmProviderServicesApi().At(server);
                Seam.Register<CorePlugin>(new IApi[] { api });
                // SignIn without a token still lets the call go out; this test only looks at the
                // status.
                Seam.SignIn();

                var response = await api.GetClientStatistics();

                Assert.False(response.Ok);
                // The 401 from the server is expected back unchanged as the response's StatusCode,
                // alongside Ok being false.
                Assert.Equal((HttpStatusCode)status, response.StatusCode);
            }
        }
    }

    public class SettingsTests
    {
        [Fact]
        public void SettingsReadBackFromTheirFilesTakeTheRequestedType()
        {
            Seam.Compose(typeof(CorePlugin));
            // Values go in through three stores: app and plugin settings through their setters,
            // api settings by writing their JSON file directly below.
            AppSettings.Instance.SaveSetting("RecentOffices", new List<string> { "office-1", "office-2" });
            PluginSettingsStore.Instance.SetPluginSetting(typeof(CorePlugin), "RecentOffices", new List<string> { "office-1" });
            // The api settings file sits under the user's ApplicationData folder; writing it here
            // means the read below starts from file content, not from a setter.
            var apiFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PrideNix/Data/DesktopApp_ApiSettings.json");
            File.WriteAllText(apiFile, "{\"AmRealtimeApiCore\":{\"RetryCount\":3,\"Office\":{\"Id\":\"office-1\"}}}");
            try
            {
                // Setting each private static _instance field to null drops the objects the saves
                // above went through, so the reads below cannot be answered from their memory.
                foreach (var type in new[] { typeof(AppSettings), typeof(ApiSettings), typeof(PluginSettingsStore) })
                    type.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);

                Assert.Equal(new List<string> { "office-1", "office-2" }, AppSettings.Instance.GetSetting<List<string>>("RecentOffices"));
                Assert.Equal(new List<string> { "office-1" }, PluginSettingsStore.Instance.GetPluginSetting<List<string>>(typeof(CorePlugin), "RecentOffices"));
                // RetryCount is read from the AmRealtimeApiCore section of the file as an int.
                Assert.Equal(3, ApiSettings.Instance.GetApiSetting<int>(typeof(AmRealtimeApiCore), "RetryCount"));
                // This overload names the owning api as a type argument and turns the nested
                // Office JSON object into an Office.
                Assert.Equal("office-1", ApiSettings.Instance.GetApiSetting<AmRealtimeApiCore, Office>("Office").Id);
            }
            finally
            {
                // Deleting in finally keeps this file from feeding later runs even when an
                // assertion fails.
                File.Delete(apiFile);
            }
        }
    }

    public class ConnectionStatusTests
    {
        [Fact]
        public void AHostThatDoesNotResolveIsNotUp()
        {
            // The .invalid top-level name is reserved and does not resolve, so the check must
            // report the host as down.
            Assert.False(ConnectionStatusUtils.IsHostUp("no-such-host.invalid"));
        }
    }
}
