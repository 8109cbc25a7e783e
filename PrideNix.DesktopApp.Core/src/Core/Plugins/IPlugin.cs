using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Extensibility;
using MahApps.Metro.Controls.Dialogs;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows.Controls;

namespace PrideNix.DesktopApp.Core.Plugins
{
    /// <summary>
    /// Contract for plugins discovered through MEF; they reach apis and controllers by type or by
    /// name.
    /// </summary>
    public interface IPlugin
    {
        T GetApi<T>() where T : class, IApi;
        T GetApiAs<T>(string name);

        T GetController<T>() where T : class, IController;        
        T GetControllerAs<T>(string name);

        T GetView<T>(string UILocation) where T : ContentControl;
        List<ContentControl> GetViews(string UILocation, bool rebuildViews = false);

        PluginSettings Settings { get; set; }
        
        IEnumerable<IController> GetControllers();

        IEnumerable<IApi> GetApis();

        /// <summary>
        /// init levels will be used to on initialization process to properly init plugins before other plugins
        /// if Level = -1 the plugin is supposed to init itself and make the required changes to the parent window
        /// on application change levels
        /// Level = 0 the pluign is initialized after apis ans pluigin controllers are loaded this phase is used
        /// to do cross plugin controller/api initialization
        /// The other phase(s) are used so plugins can override other plugins definitions
        /// </summary>
        bool Init(int initLevel = -1);
        /// <summary>
        /// Init runs once per level, so a plugin overriding another must use a higher level.
        /// </summary>
        bool CheckInitLevel(int initLevel);
        
        bool Initialized { get; set; }

        bool Ready { get; set; }

        int InitLevel { get; }

        bool Available { get; set; }

        bool Active { get; }

        void AppLogout();
        void AppLogin();
        void AppQuit();
    }

    public interface IJivePlugin:IPluginInterface, IPlugin
    {
        void ShowMockCallWindow();
    }
}
