/*
 * Builds a MEF composition container from this assembly plus any assemblies in a Plugins folder
 * next to it and in that folder's direct subfolders. It then fills the imports of objects passed
 * to Compose. The scan happens once, in the constructor.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Reflection;
using PrideNix.DesktopApp.Core.Logging;

namespace PrideNix.DesktopApp.Core.Controllers
{
    public class ApplicationCatalog
    {
        private static Logger _logger = new Logger(typeof(ApplicationCatalog));

        private AggregateCatalog catalog;
        private CompositionContainer container;
        /// <summary>
        /// The folder of the running assembly is the root for the Plugins lookup.
        /// </summary>
        private string startUpPath = new FileInfo(Assembly.GetExecutingAssembly().Location).Directory.FullName;

        public ApplicationCatalog()
        {
            catalog = new AggregateCatalog();

            _logger.Info(() => "Building plugin catalog");
            catalog.Catalogs.Add(new AssemblyCatalog(typeof(ApplicationCatalog).Assembly));

            try
            {
                // The path is joined with a backslash, so it follows the Windows path form. Only
                // one level of subfolders is scanned below it.
                var dInfo = new DirectoryInfo(string.Format("{0}\\Plugins", startUpPath));

                if (dInfo.Exists)
                {
                    _logger.Info(() => $"Searching for plugins in {dInfo.FullName}");

                    catalog.Catalogs.Add(new DirectoryCatalog(dInfo.FullName));

                    foreach (var subDir in dInfo.EnumerateDirectories())
                    {
                        catalog.Catalogs.Add(new DirectoryCatalog(subDir.FullName));
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure during scanning is logged, and the container is still built from the
                // catalogs already added, which always include this assembly.
                _logger.Error(ex);
            }

            container = new CompositionContainer(catalog);
        }

        public void Compose(object part)
        {
            try
            {
                // Composition errors are logged and swallowed, so the part may be left with
                // unfilled imports.
                AttributedModelServices.ComposeParts(container, part);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }
    }
}
