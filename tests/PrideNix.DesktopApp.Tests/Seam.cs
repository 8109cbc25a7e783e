using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Plugins;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrideNix.DesktopApp.Tests
{
    /// <summary>
    /// Joins the program's parts as ApplicationController.LoadPlugins and PluginBase.Init do,
    /// without the assembly scans that Mono cannot run over WPF assemblies: MEF composes the real
    /// PluginController over the named plugin types, then each plugin gets the parts its Init
    /// would create. Settings files go to a folder of the test run.
    /// </summary>
    public static class Seam
    {
        static Seam()
        {
            var home = Path.Combine(Path.GetTempPath(), "pridenix-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            Environment.SetEnvironmentVariable("HOME", home);
        }

        public static ApplicationController App => ApplicationController.Instance;

        /// <summary>
        /// A fresh PluginController holding the given plugins, with no session and none of the
        /// event handlers that earlier tests' parts subscribed, as at the program's start.
        /// </summary>
        public static void Compose(params Type[] pluginTypes)
        {
            foreach (var name in new[] { "NotificationEvent", "ApplicationEvent", "Login", "ChangeScreen", "ApplicationPropertyChanged" })
            {
                typeof(ApplicationController).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(App, null);
            }
            var controller = new PluginController();
            typeof(ApplicationController).GetField("_pluginController", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(App, controller);
            AttributedModelServices.ComposeParts(new CompositionContainer(new TypeCatalog(pluginTypes)), controller);
            App.ConnectionData = null;
            App.DiscoveryData = null;
        }

        /// <summary>
        /// Registers the parts on the plugin as its Init would, and marks it initialized.
        /// </summary>
        public static T Register<T>(IEnumerable<IApi> apis, IEnumerable<IController> controllers = null) where T : PluginBase
        {
            var plugin = App.GetPlugin<T>();
            plugin.Apis = apis.ToList();
            plugin.Controllers = (controllers ?? Enumerable.Empty<IController>()).ToList();
            plugin.Available = true;
            plugin.Initialized = true;
            return plugin;
        }

        /// <summary>
        /// Points the api at the test server, keeping its path, and initializes it.
        /// </summary>
        public static TApi At<TApi>(this TApi api, FakeServer server) where TApi : ApiBase
        {
            var uri = new UriBuilder(api.Uri) { Scheme = "http", Host = "127.0.0.1", Port = server.Port };
            api.RegisterOverrideBaseUrl(uri.ToString());
            if (!api.Initialized) api.Init();
            return api;
        }

        /// <summary>
        /// An open session, as a login leaves it.
        /// </summary>
        public static void SignIn(string accessToken = "token-1")
        {
            App.ConnectionData = new ConnectionData() { Token = new Token() { AccessToken = accessToken } };
        }
    }
}
