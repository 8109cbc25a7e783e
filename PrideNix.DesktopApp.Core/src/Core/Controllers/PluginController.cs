/*
 * Discovers plugins by composing itself against a new ApplicationCatalog and exposes the results
 * through Plugins.
 */
using PrideNix.DesktopApp.Core.Extensibility;
using PrideNix.DesktopApp.Core.Logging;
using PrideNix.DesktopApp.Core.Plugins;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;

namespace PrideNix.DesktopApp.Core.Controllers
{
    /// <summary>
    /// Controller that manages plugins
    /// </summary>
    public class PluginController
    {
        private static Logger _logger = new Logger(typeof(PluginController));

        /// <summary>
        /// Compose in LoadPlugins fills this field, and until then it is null, so reading Plugins
        /// before LoadPlugins throws. Each Lazy entry creates its plugin only when Value is read.
        /// </summary>
        [ImportMany]
        private IEnumerable<Lazy<IPlugin, IPluginDefinition>> plugins;

        public IEnumerable<IPlugin> Plugins
        {
            get
            {
                foreach (var item in plugins)
                    yield return item.Value;
            }
        }

        public PluginController()
        {

        }

        public void LoadPlugins()
        {
            ApplicationCatalog catalog = new ApplicationCatalog();
            _logger.Info(() => "Loading Plugins");
            catalog.Compose(this);

            // This loop reads every Value, so all plugins are created at load time. Each
            // LoadPlugins call scans again with a new catalog.
            foreach (var plugin in this.Plugins)
            {
                _logger.Info(() => $"Plugin loaded: {plugin}");
            }
        }
    }
}
