/*
 * Discovers a plugin's parts by reflection and keeps plugin settings in a per-user JSON file.
 * PluginBase.Init scans the plugin's own assembly for concrete controller, API and view types. It
 * creates controllers and APIs at once, and records view types with their
 * ApplicationViewAttribute. GetViews later creates the view controls for one UI location and
 * caches them for GetView. PluginSettings reads and writes through the shared
 * PluginSettingsStore.Instance, keyed by the plugin type's full name. The store loads once on
 * first access, merging a default file beside the assembly with the user file, and each
 * SetPluginSetting call rewrites the user file.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Windows.Controls;
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Logging;
using PrideNix.DesktopApp.Core.Views;
using PrideNix.DesktopApp.Core.Controllers;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Dynamic;
using System.IO;
using PrideNix.DesktopApp.Core.Utils;
using PrideNix.DesktopApp.Core.Plugins.Notifications;

namespace PrideNix.DesktopApp.Core.Plugins
{
    /// <summary>
    /// Base class to create your plugin
    /// </summary>
    public abstract class PluginBase: IPlugin
    {
        private static Logger _logger = new Logger(typeof(PluginBase));

        /// <summary>
        /// Method to retrieve all the apis registered in your plugin
        /// </summary>
        public List<IApi> Apis { get; set; } = null;
        /// <summary>
        /// Method to retrieve all controllers registered in your plugin
        /// </summary>
        public List<IController> Controllers { get; set; } = null;

        /// <summary>
        /// Method to retrieve all views registered in your plugin
        /// </summary>
        public List<ApplicationViewDefinition> Views { get; set; } = null;

        /// <summary>
        /// This method will return an instance of an api given its type
        /// </summary>
        /// <typeparam name="T">The api type</typeparam>
        /// <returns>Instance of abstract class T</returns>
        public T GetApi<T>() where T : class, IApi
        {
            // Apis stays null until Init runs, so any lookup before that returns null.
            if (Apis != null)
            {
                foreach (IApi api in Apis)
                {
                    // The match is on the exact runtime type, so an instance of a subclass of T is
                    // not found; the first match in list order wins.
                    if (api.GetType() == typeof(T))
                    {
                        return api as T;
                    }
                }
            }
            return default(T);
        }

        /// <summary>
        /// Looks up by the simple type name without namespace, ignoring case, e.g. "orderapi"
        /// matches a class named OrderApi in any namespace; the first match is passed to
        /// As&lt;T&gt;, and default(T) comes back when nothing matches or before Init.
        /// </summary>
        public T GetApiAs<T>(String name)
        {
            if (Apis != null)
            {
                foreach (IApi api in Apis)
                {
                    if (String.Equals(api.GetType().Name, name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return api.As<T>();
                    }
                }
            }
            return default(T);
        }


        /// <summary>
        /// This method will return an instance of a controller given its type
        /// </summary>
        /// <typeparam name="T">The controller type</typeparam>
        /// <returns>Instance of abstract class T</returns>
        public T GetController<T>() where T : class, IController
        {
            // Same rules as GetApi: null before Init, or when no controller has exactly the type
            // T.
            if (Controllers != null)
            {
                foreach (IController controller in Controllers)
                {
                    if (controller.GetType() == typeof(T))
                    {
                        return controller as T;
                    }
                }
            }

            return default(T);
        }

        /// <summary>
        /// Name lookup as in GetApiAs, run over the controllers instead of the APIs.
        /// </summary>
        public T GetControllerAs<T>(string name)
        {
            if (Controllers != null)
            {
                foreach (IController controller in Controllers)
                {
                    if (String.Equals(controller.GetType().Name, name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return controller.As<T>();
                    }
                }
            }

            return default(T);
        }

        /// <summary>
        /// Returns the list itself, not a copy, or null before Init.
        /// </summary>
        public IEnumerable<IController> GetControllers()
        {
            return this.Controllers;
        }

        public IEnumerable<IApi> GetApis()
        {
            return Apis;
        }

        /// <summary>
        /// Views are built once per UI location and cached in _views; a second call returns the
        /// same instances with a warning, unless rebuildViews is true, which creates fresh
        /// instances and replaces the cached list.
        /// </summary>
        public List<ContentControl> GetViews(string UILocation, bool rebuildViews=false)
        {
            if (_views.ContainsKey(UILocation) && !rebuildViews)
            {
                _logger.Warn(() => $"Returning previous built views for ui location '{UILocation}'. are you trying to inject them again?");
                return _views[UILocation];
            }

            List<ContentControl> result = new List<ContentControl>();
            // Before Init, Views is null: the result is an empty list and nothing is cached, so a
            // later call still builds.
            if(Views!=null)
            {
                foreach (var viewDef in Views)
                {
                    // The location match is exact and case-sensitive.
                    if(String.Equals(viewDef.Attribute.UILocation, UILocation))
                    {
                        _logger.Debug(() => $"Creating instance of {viewDef.ControlType} from the ui location '{UILocation}'");
                        try
                        {
                            // Init records only types assignable to ContentControl, so the cast
                            // holds; a constructor that throws is logged and only that view is
                            // left out of the result.
                            result.Add(Activator.CreateInstance(viewDef.ControlType) as ContentControl);
                        }catch(Exception e)
                        {
                            _logger.Error(e, $"Error creating instance of {viewDef.ControlType}");
                        }
                    }
                }
                // The indexer covers the rebuild case, where Add would throw on the existing key.
                if (_views.ContainsKey(UILocation))
                {
                    _views[UILocation] = result;
                }
                else
                {
                    _views.Add(UILocation, result);
                }
            }
            return result;
        }

        /// <summary>
        /// Reads only the cache, so it returns null until GetViews has been called for this
        /// location; the type match is exact.
        /// </summary>
        public T GetView<T>(string UILocation) where T:ContentControl
        {
            if (_views.ContainsKey(UILocation))
            {
                foreach (var view in _views[UILocation])
                {
                    if(view.GetType()==typeof(T))
                    {
                        return view as T;
                    }
                }
            }
            return default(T);
        }

        public PluginSettings Settings { get; set; }
        public bool Initialized { get; set; } = false;
        public bool Ready { get; set; } = false;
        /// <summary>
        /// Init proceeds only when it is called with this exact level.
        /// </summary>
        public virtual int InitLevel => 0;
        /// <summary>
        /// Defaults to false, and Init refuses to run while it is false, so a subclass must set it
        /// to true.
        /// </summary>
        public virtual bool Available { get; set; } = false;
        /// <summary>
        /// False when Settings is null; otherwise each read goes to the shared store.
        /// </summary>
        public bool Active => Settings?.Active ?? false;

        /// <summary>
        /// Maps a UI location to the controls GetViews built for it.
        /// </summary>
        private Dictionary<String, List<ContentControl>> _views = new Dictionary<string, List<ContentControl>>();

        /// <summary>
        /// Settings are keyed by the concrete subclass type, so each plugin class gets its own
        /// entry in the store.
        /// </summary>
        public PluginBase()
        {
            Settings = new PluginSettings(this.GetType());
        }

        public PluginBase(PluginSettings settings)
        {
            Settings = settings;

        }

        /// <summary>
        /// Called at the start of Init once the level check passes, before the part lists are
        /// replaced.
        /// </summary>
        public virtual void OnInit() { }
        /// <summary>
        /// Called after the scan finishes, also when the plugin is inactive.
        /// </summary>
        public virtual void OnInitComplete() { }

        /// <summary>
        /// E.g. with the default InitLevel 0 and Available true, CheckInitLevel(0) is true, while
        /// Init() with its default argument -1 returns false.
        /// </summary>
        public bool CheckInitLevel(int initLevel)
        {
            return initLevel == InitLevel && Available;
        }

        public virtual bool Init(int initLevel=-1)
        {
            if(!CheckInitLevel(initLevel))
            {
                return false;
            }

            OnInit();

            _logger.Info(() => $"Initializing Plugin {this}");
            // Each call replaces all three lists, so running Init again drops the controllers and
            // APIs created before.
            this.Controllers = new List<IController>();
            this.Apis = new List<IApi>();
            this.Views = new List<ApplicationViewDefinition>();

            // Only the plugin's own assembly is scanned, so parts defined in referenced assemblies
            // are not found.
            Assembly pluginAssembly = this.GetType().Assembly;
            _logger.Info(() => $"Loading plugin Parts {this}");

            // An inactive plugin still finishes Init, with empty controller and API lists; only
            // views implementing IPluginSettingView are recorded.
            if(!Settings.Active)
            {
                _logger.Warn(()=>"Plugin is not active skipping load of plugin parts, except the Settings View");
            }

            foreach (Type type in pluginAssembly.GetTypes())
            {
                if (!type.IsInterface && !type.IsAbstract)
                {
                    // Checked before IApi and IView in an else-if chain, so a type implementing
                    // several of these is registered only as a controller; ApplicationController
                    // itself is excluded.
                    if (typeof(IController).IsAssignableFrom(type) && type != typeof(ApplicationController))
                    {
                        if(Settings.Active)
                        {
                            _logger.Debug(() => $"Loading Controller {type}");
                            // Construction is tried in order: a public parameterless constructor,
                            // then a public static Instance property, then a non-public
                            // parameterless constructor; a type offering none of these is skipped
                            // without an error being logged.
                            if (type.GetConstructor(Type.EmptyTypes) != null)
                            {
                                try
                                {
                                    this.Controllers.Add((IController)Activator.CreateInstance(type));
                                }catch(Exception e)
                                {
                                    _logger.Error(e);
                                }
                            }else
                            {
                                var instanceProperty = type.GetProperty("Instance", BindingFlags.Static | BindingFlags.Public);
                                if(instanceProperty!=null)
                                {
                                    _logger.Debug(() => $"Using Instance property for singleton initialization");
                                    try
                                    {
                                        // The getter is invoked with a null target because the
                                        // property is static; the object it returns is added as it
                                        // is.
                                        IController controller = instanceProperty.GetMethod.Invoke(null, new object[0]) as IController;
                                        this.Controllers.Add(controller);
                                    }catch(Exception e)
                                    {
                                        _logger.Error(e);
                                    }
                                }else
                                {
                                    // Only a constructor with no parameters is looked up here.
                                    var nonPublicConstructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[0], null);
                                    if(nonPublicConstructor != null)
                                    {
                                        _logger.Warn(() => $"Using non public constructor for initialization");
                                        try
                                        {
                                            IController controller = nonPublicConstructor.Invoke(new object[0]) as IController;
                                            this.Controllers.Add(controller);
                                        }catch(Exception e)
                                        {
                                            _logger.Error(e);
                                        }
                                    }
                                }
                            }
                        }                        
                    }
                    else if (typeof(IApi).IsAssignableFrom(type))
                    {
                        if(Settings.Active)
                        {
                            _logger.Debug(() => $"Loading Api {type}");
                            try
                            {
                                // APIs need a public parameterless constructor; without one
                                // CreateInstance throws and the error is only logged.
                                this.Apis.Add((IApi)Activator.CreateInstance(type));
                            }
                            catch (Exception e)
                            {
                                _logger.Error(e);
                            }
                        }
                    }else if(typeof(IView).IsAssignableFrom(type) && typeof(ContentControl).IsAssignableFrom(type))
                    {
                        // Settings views are recorded even for an inactive plugin, so its settings
                        // view is still available.
                        if(Settings.Active || typeof(IPluginSettingView).IsAssignableFrom(type))
                        {
                            _logger.Debug(() => $"Loading View {type}");
                            //get the views location from the attribute
                            var customAttributes = type.GetCustomAttributes(typeof(ApplicationViewAttribute), false);
                            // Inherited attributes are not searched, so the attribute must be
                            // declared on the view class itself; only the first one found is used.
                            if(customAttributes!=null && customAttributes.Length>0)
                            {
                                ApplicationViewAttribute attribute = customAttributes[0] as ApplicationViewAttribute;
                                if(attribute!=null)
                                {
                                    this.Views.Add(new ApplicationViewDefinition()
                                    {
                                        Attribute = attribute,
                                        ControlType = type
                                    });
                                }
                            }else
                            {
                                _logger.Error(() => $"View implements IView but doesn't have the ApplicationView attribute... ignoring view ");
                            }                            
                        }
                    }
                }
            }
            // Set even when the plugin is inactive or some parts failed to load, because
            // construction errors are only logged.
            Initialized = true;
            OnInitComplete();
            return true;
        }

        /// <summary>
        /// These hooks are empty by default; subclasses override the ones they need.
        /// </summary>
        public virtual void AppLogout() { }

        public virtual void AppLogin() { }

        public virtual void AppQuit() { }


    }

    /// <summary>
    /// Represents the settings of the plugin.
    /// When a plugin is loaded from the application, this settings are loaded from the user Settings.
    /// Settings are plugin specific so you need to use the corresponding settings object for the plugin you are using. 
    /// </summary>
    public class PluginSettings: INotifyPropertyChanged
    {
        

        private Type pluginType = null;
        public Type PluginType => pluginType;


        /// <summary>
        /// The type's FullName is the store key for every value this object reads or writes.
        /// </summary>
        public PluginSettings(Type pluginType)
        {
            this.pluginType = pluginType;

        }

        /// <summary>
        /// The getter first registers a default of true, so a plugin with no stored value reads as
        /// active.
        /// </summary>
        public bool Active {
            get
            {
                //make sure this setting exists...
                PluginSettingsStore.Instance.AddDefaultSetting(pluginType, "Active", true);
                return PluginSettingsStore.Instance.GetPluginSetting<bool>(pluginType,"Active");
            }
            set
            {               
                // Writes and raises PropertyChanged only when the value differs, and each write
                // saves the whole store to disk.
                if(PluginSettingsStore.Instance.GetPluginSetting<bool>(pluginType,"Active")!=value)
                {                    
                    PluginSettingsStore.Instance.SetPluginSetting(pluginType,"Active", value);
                    OnPropertyChanged();
                }
            } 
            
        }

        /// <summary>
        /// An empty dictionary is registered as the default first; a value loaded from JSON is
        /// converted once and cached, so later reads return the same dictionary object that
        /// AddNotificationSettings adds to.
        /// </summary>
        Dictionary<String, NotificationSettings> NotificationSettings
        {
            get
            {
                EnsureNotificationSettings();
                return PluginSettingsStore.Instance.GetPluginSetting<Dictionary<String, NotificationSettings>>(pluginType, "NotificationSettings");
            }
        }

        private void EnsureNotificationSettings()
        {
            PluginSettingsStore.Instance.AddDefaultSetting(pluginType, "NotificationSettings", new Dictionary<String, NotificationSettings>());
        }

        /// <summary>
        /// An existing name keeps its settings, and the description and position apply only to a
        /// new entry; the addition stays in memory and reaches the file on the next Save.
        /// </summary>
        public void AddNotificationSettings(String notificationName, string description,NotificationPosition defaultPosition= NotificationPosition.BottomRight)
        {
            if(!NotificationSettings.ContainsKey(notificationName))
            {
                var settings = new NotificationSettings() { Label = description };
                settings.Position=defaultPosition;
                NotificationSettings.Add(notificationName, settings);
            }
        }

        public IEnumerable<NotificationSettings> GetNotificationSettings()
        {
            return NotificationSettings.Values;
        }

        /// <summary>
        /// Returns null for an unknown name rather than throwing.
        /// </summary>
        public NotificationSettings GetNotificationSettings(String notificationName)
        {
            if(NotificationSettings.ContainsKey(notificationName))
            {
                return NotificationSettings[notificationName];
            }
            return null;
        }



        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling member's name, e.g. "Active" when called from its
        /// setter.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }

    /// <summary>
    /// This class manages a json storage for plugin settings. it handles the load from a json file and json strings and stores it as a map map<string,map<string,object>   (plugin->setting->value) 
    /// 
    /// This class merges the data from the files hardcoded in dev. mode (found on the dlls folder) , and the data found at per-user settings AppDate local path
    /// </summary>
    public class PluginSettingsStore
    {
        private static Logger _logger = new Logger(typeof(PluginSettingsStore));

        private static object _instanceLocker = new object();
        private static PluginSettingsStore _instance = null;
        /// <summary>
        /// Double-checked locking: the store is created and loaded once, and it is assigned to
        /// _instance only after Load has run.
        /// </summary>
        public static PluginSettingsStore Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_instanceLocker)
                    {
                        if (_instance == null)
                        {
                            var instance = new PluginSettingsStore();
                            instance.Load();
                            _instance = instance;
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Maps plugin type full name to setting name to value. Values loaded from JSON arrive as
        /// primitives such as long, or as JToken for objects and arrays, and the getters convert
        /// them on read.
        /// </summary>
        private Dictionary<string, Dictionary<string, object>> settings = new Dictionary<string, Dictionary<string, object>>();

        #region definition of default settings

        public const String UriSetting = "Uri";
        public const String VersionSetting = "Version";
        #endregion


        /// <summary>
        /// This method will add a default setting, it will never override an existing setting. it won't do anything if the setting already exists
        /// </summary>
        /// <typeparam name="T">The type of the plugin</typeparam>
        /// <typeparam name="V">The type of the setting</typeparam>
        /// <param name="setting">The name of the setting to add</param>
        /// <param name="value">The value of the setting to add</param>
        public void AddDefaultSetting<T, V>(string setting, V value) where T:PluginBase
        {
            AddDefaultSetting(typeof(T), setting, value);
        }

        public void AddDefaultSetting<T>(string setting, object value) where T : PluginBase
        {
            AddDefaultSetting(typeof(T), setting, value);
        }

        /// <summary>
        /// Never overwrites an existing value and does not save; a new default reaches the file on
        /// the next Save.
        /// </summary>
        public void AddDefaultSetting(Type plugin, string setting, object value)
        {
            if (!settings.ContainsKey(plugin.FullName))
            {
                settings.Add(plugin.FullName
                    , new Dictionary<String, object>());
            }

            if (!settings[plugin.FullName].ContainsKey(setting))
            {
                settings[plugin.FullName].Add(setting, value);
            }
        }

        /// <summary>
        /// This method will set a setting value on the current store. Notice that the setting won't be added if it does not exist, for that is what the AddDefaultSetting method is for
        /// don't imagine this is the case, but Don't allow the use of null in the value parameter!!!!
        /// </summary>
        /// <typeparam name="T">The type of the plugin owner</typeparam>
        /// <typeparam name="V">The type of the setting</typeparam>
        /// <param name="setting">The name of the setting</param>
        /// <param name="value">The value of the setting</param>
        public void SetPluginSetting<T, V>(string setting, V value) where T:PluginBase
        {
            // Adds the setting when it is missing, otherwise overwrites it, then rewrites the
            // settings file; the three overloads behave the same and differ only in how the plugin
            // type is given.
            string pluginType = typeof(T).FullName;
            if (!settings.ContainsKey(pluginType))
            {
                settings.Add(pluginType,
                    new Dictionary<string, object>());
            }
            if (!settings[pluginType].ContainsKey(setting))
            {
                settings[pluginType].Add(setting, value);
            }else
            {
                settings[pluginType][setting] = value;
            }
            Save();
        }

        public void SetPluginSetting<T>(string setting, object value) where T : PluginBase
        {
            string pluginType = typeof(T).FullName;
            if (!settings.ContainsKey(pluginType))
            {
                settings.Add(pluginType,
                    new Dictionary<string, object>());
            }
            if (!settings[pluginType].ContainsKey(setting))
            {
                settings[pluginType].Add(setting, value);
            }
            else
            {
                settings[pluginType][setting] = value;
            }
            Save();
        }


        public void SetPluginSetting(Type pluginType, string setting, object value)
        {
            string pluginFullName = pluginType.FullName;
            if (!settings.ContainsKey(pluginFullName))
            {
                settings.Add(pluginFullName,
                    new Dictionary<string, object>());
            }
            if (!settings[pluginFullName].ContainsKey(setting))
            {
                settings[pluginFullName].Add(setting, value);
            }
            else
            {
                settings[pluginFullName][setting] = value;
            }
            Save();
        }

        /// <summary>
        /// This method will retrieve a setting from the current store
        /// </summary>
        /// <typeparam name="T">The type of the plugin</typeparam>
        /// <typeparam name="V">The type of the setting to be retrieved</typeparam>
        /// <param name="setting">The setting name to retrieve</param>
        /// <returns>The value of the setting</returns>
        public V GetPluginSetting<T, V>(string setting) where T:PluginBase
        {
            if(settings.ContainsKey(typeof(T).FullName)
                && settings[typeof(T).FullName].ContainsKey(setting))
            {
                object value = settings[typeof(T).FullName][setting];
                // Three cases: already the right type, a JSON object or array converted once and
                // cached back, or a primitive converted with Convert.ChangeType, e.g. a stored long
                // 5 read as int 5.
                if (value is V)
                {
                    return (V)value;
                }
                else if(value is JToken)
                {
                    V toObject = (value as JToken).ToObject<V>();
                    return (V)(settings[typeof(T).FullName][setting] = toObject);
                }
                else
                {
                    return (V)Convert.ChangeType(value, typeof(V));
                }
            }

            return default(V);
        }

        /// <summary>
        /// Uses the same three conversions as the overload above, keyed by the given Type; a
        /// missing plugin or setting gives default(V), e.g. false for bool.
        /// </summary>
        public V GetPluginSetting<V>(Type plugin, string setting) 
        {
            if (settings.ContainsKey(plugin.FullName)
                && settings[plugin.FullName].ContainsKey(setting))
            {
                object value = settings[plugin.FullName][setting];
                if (value is V)
                {
                    return (V)value;
                }
                else if (value is JToken)
                {
                    V toObject = (value as JToken).ToObject<V>();
                    return (V)(settings[plugin.FullName][setting] = toObject);
                }
                else
                {
                    // Convert.ChangeType throws when the value cannot be converted, e.g. a stored
                    // string "abc" read as int.
                    return (V)Convert.ChangeType(value, typeof(V));
                }
            }

            return default(V);
        }

        /// <summary>
        /// This method will retrieve a setting from the current store
        /// </summary>
        /// <typeparam name="T">The type of the plugin</typeparam>
        /// <param name="setting">The setting name to retrieve</param>
        /// <returns>The value of the setting</returns>
        public object GetPluginSetting<T>(string setting)
        {
            // Only a JObject is converted, to an ExpandoObject that replaces the stored value, so
            // later reads return that same object; a JArray or primitive is returned unchanged,
            // and a missing entry gives null.
            if (settings.ContainsKey(typeof(T).FullName)
                && settings[typeof(T).FullName].ContainsKey(setting))
            {
                object value = settings[typeof(T).FullName][setting];
                if (value is JObject)
                {
                    dynamic toObject = (value as JObject).ToObject<ExpandoObject>();
                    return settings[typeof(T).FullName][setting] = toObject;
                }
                else
                {
                    return value;
                }
            }

            return null;
        }

        /// <summary>
        /// Same as the overload above, with the plugin given as a Type.
        /// </summary>
        public object GetPluginSetting(Type plugin, string setting)
        {
            if (settings.ContainsKey(plugin.FullName)
                && settings[plugin.FullName].ContainsKey(setting))
            {
                object value = settings[plugin.FullName][setting];
                if (value is JObject)
                {
                    dynamic toObject = (value as JObject).ToObject<ExpandoObject>();
                    return settings[plugin.FullName][setting] = toObject;
                }
                else
                {
                    return value;
                }
            }

            return null;
        }

        /// <summary>
        /// This method will load global plugin settings from the settings file
        /// </summary>
        private void Load()
        {
            // The same file name is used for the default file and for the per-user file.
            string filename = "DesktopApp_PluginSettings.json";
            string AppDataString = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string defaultSettingsDirectory = new FileInfo(Assembly.GetExecutingAssembly().Location).Directory.FullName;

            var folder = "PrideNix/Data";
            var directory = string.Format("{0}/{1}", AppDataString, folder);
            String filePath = string.Format("{0}/{1}", directory, filename);


            // The default file sits next to the executing assembly.
            var defaultFile = string.Format("{0}\\{1}", defaultSettingsDirectory, filename);

            if (!System.IO.Directory.Exists(directory))
            {
                _logger.Info(() => $"Configuration directory not found. creating directory {directory}");
                System.IO.Directory.CreateDirectory(directory); //if the folder doesn't exist create it
            }

            FileInfo defaultFileInfo = new FileInfo(defaultFile);
            if (defaultFileInfo.Exists)
            {
                _logger.Info(() => $"Loading default configuration file: {defaultFileInfo.FullName}");
                using (FileStream file = File.OpenRead(defaultFileInfo.FullName))
                {
                    using (StreamReader reader = new StreamReader(file))
                    {
                        string json = reader.ReadToEnd();
                        try
                        {
                            // The default file replaces the whole dictionary; an empty file or a
                            // JSON null keeps the empty one.
                            Dictionary<string, Dictionary<string, object>> deserializedJson = JsonConvert.DeserializeObject<Dictionary<String, Dictionary<string, object>>>(json);
                            // After this line the default file's entries are the whole store, so
                            // any default added before Load would be lost; Load runs before the
                            // instance is published.
                            settings = deserializedJson ?? settings;
                        }
                        catch (Exception e)
                        {
                            _logger.Error(e);
                        }
                    }
                }
            }else
            {
                _logger.Info(() => $"Default api configuration file '{defaultFileInfo.FullName}' not found using hardcoded dev. settings");
            }

            // The user file is merged over the defaults one setting at a time, so user values win
            // without replacing a plugin's whole entry. E.g. defaults
            // {"P":{"Active":true,"Uri":"x"}} and user {"P":{"Active":false}} give
            // {"P":{"Active":false,"Uri":"x"}}.
            if (File.Exists(filePath))
            {
                _logger.Info(() => $"loading configuration file {filePath}");
                using (FileStream file = File.OpenRead(filePath))
                {
                    using (StreamReader reader = new StreamReader(file))
                    {
                        string json = reader.ReadToEnd();
                        try
                        {
                            _logger.Info(()=> $"merging configuration from {filePath}");
                            Dictionary<string, Dictionary<string, object>> deserializedJson = JsonConvert.DeserializeObject<Dictionary<String, Dictionary<string, object>>>(json);
                            if (settings == null)
                            {
                                settings = new Dictionary<string, Dictionary<string, object>>();
                            }
                            foreach (string key in deserializedJson.Keys)
                            {
                                if(!settings.ContainsKey(key))
                                {
                                    settings.Add(key, new Dictionary<string, object>());
                                }

                                Dictionary<string, object> keyDictionary = settings[key];
                                Dictionary<string, object> newKeyDictionary = deserializedJson[key];
                                foreach(String subkey in newKeyDictionary.Keys)
                                {
                                    if(keyDictionary.ContainsKey(subkey))
                                    {
                                        keyDictionary[subkey] = newKeyDictionary[subkey];
                                    }else
                                    {
                                        keyDictionary.Add(subkey, newKeyDictionary[subkey]);
                                    }
                                }
                            }
                            
                        }
                        catch (Exception e)
                        {
                            // A parse or merge failure is logged, and whatever was merged before
                            // it stays in place.
                            _logger.Error(e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This method will save the serialization of the current plugin settings object (map<string,map<string,object>) string=(plugin)string=(setting) value=objects
        /// </summary>
        public bool Save()
        {
            //get all the settings in this setting store, and serialize it to json

            string json = JsonConvert.SerializeObject(settings);
            // The whole store is written, including defaults that were never changed, so the user
            // file ends up holding every known setting.
            string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var folder = "PrideNix/Data";
            var directory = string.Format("{0}/{1}", path, folder);
            var filePath = string.Format("{0}/{1}", directory, "DesktopApp_PluginSettings.json");

            if (!System.IO.Directory.Exists(directory))
            {
                System.IO.Directory.CreateDirectory(directory); //if the folder doesn't exist create it
            }

            //open a stream to the file
            using (FileStream file = File.Open(filePath, FileMode.Create))
            {
                // The file was opened with FileMode.Create, which truncates an existing file, so
                // the new JSON replaces the old content entirely.
                using (StreamWriter writer = new StreamWriter(file))
                {
                    writer.Write(json);
                }
            }

            // Returns true once the file is written; I/O errors are not caught here and reach the
            // caller, including every SetPluginSetting overload.
            return true;
        }
    }
}
