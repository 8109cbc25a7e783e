/*
 * Process-wide store of per-API settings, keyed first by API type name and then by setting name.
 * Values load once from a JSON file beside the executing assembly, then a per-user file under the
 * application-data folder is merged in, and user values override install values. ApiBase reads its
 * URL and other values through GetApiSetting and registers fallbacks with AddDefaultSetting, which
 * only fills keys that are missing. Loaded values carry JSON types, so the typed getters convert
 * them to the requested type.
 */
using PrideNix.DesktopApp.Core.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace PrideNix.DesktopApp.Core.Api
{
    public class ApiSettings
    {
        /// <summary>
        /// Setting name under which ApiBase stores and reads its base URL.
        /// </summary>
        public const string UriSetting = "Uri";
        public const string VersionSetting = "Version";

        private static Logger _logger = new Logger(typeof(ApiSettings));

        /// <summary>
        /// The outer key is the API type's short Name, not its full name, so two API classes with
        /// the same name in different namespaces share one section.
        /// </summary>
        Dictionary<string, Dictionary<string, object>> settings = new Dictionary<string, Dictionary<string, object>>();

        private ApiSettings()
        {
        }

        private static object _instanceLocker = new Object();

        private static ApiSettings _instance = null;

        /// <summary>
        /// Singleton instance to be used through out the application
        /// </summary>
        public static ApiSettings Instance
        {
            get
            {
                // Double-checked lock, so Load runs once and the instance is shared only once loaded.
                // The dictionary itself is not locked on later reads and writes.
                if (_instance == null)
                {
                    lock (_instanceLocker)
                    {
                        if (_instance == null)
                        {
                            var instance = new ApiSettings();
                            instance.Load();
                            _instance = instance;
                        }
                    }
                }
                return _instance;
            }
        }

        public void AddDefaultSetting<T, V>(string setting, V value) where T : ApiBase
        {
            AddDefaultSetting(typeof(T), setting, value);
        }

        public void AddDefaultSetting<T>(string setting, object value) where T : ApiBase
        {
            AddDefaultSetting(typeof(T), setting, value);
        }

        /// <summary>
        /// Creates the API's section on first use and adds the value only when the key is absent.
        /// Each addition logs a warning, because a missing key means the installed file lacks it.
        /// Example: if the file already has Uri, SetDefaultUri changes nothing.
        /// </summary>
        public void AddDefaultSetting(Type api, string setting, object value)
        {
            if (!settings.ContainsKey(api.Name))
                settings.Add(api.Name, new Dictionary<string, object>());
            if (!settings[api.Name].ContainsKey(setting))
            {
                _logger.Warn(() => "Adding a new default setting (" + setting + ")!!! maybe the install config file is out of date");
                settings[api.Name].Add(setting, value);
                Save();
            }
        }

        public V GetApiSetting<T, V>(string setting) where T : ApiBase
        {
            if (settings.ContainsKey(typeof(T).Name) && settings[typeof(T).Name].ContainsKey(setting))
            {
                object result = settings[typeof(T).Name][setting];
                // JSON numbers load as long and objects as JObject, so those are converted to V;
                // a value that does not convert gets default.
                if (result is V)
                    return (V)result;
                try
                {
                    return JToken.FromObject(result).ToObject<V>();
                }
                catch (Exception)
                {
                }
            }
            return default(V);
        }

        public V GetApiSetting<V>(Type api, string setting)
        {

            // Example: a Uri stored as a string is returned as is, while a port loaded from JSON
            // as 8080 arrives as long and is converted to int through JToken. A failed conversion
            // quietly yields default(V).
            if (settings.ContainsKey(api.Name) && settings[api.Name].ContainsKey(setting))
            {
                var result = settings[api.Name][setting];
                    if (result is V)
                        return (V)result;
                try
                {
                    return JToken.FromObject(result).ToObject<V>();
                }
                catch (Exception)
                {
                }
            }
            return default(V);
        }

        /// <summary>
        /// Returns the raw stored object. T only names the section, so when the setting is missing
        /// the result is default(T), which is null for reference types.
        /// </summary>
        public object GetApiSetting<T>(string setting) 
        { 
            if (settings.ContainsKey(typeof(T).Name) && settings[typeof(T).Name].ContainsKey(setting))
                    return settings[typeof(T).Name][setting];
            return default(T);
        }

        public object GetApiSetting(Type api,string setting)
        {
            if (settings.ContainsKey(api.Name) && settings[api.Name].ContainsKey(setting))
                return settings[api.Name][setting];
            // Returns the raw stored value, or null when the section or the key is missing.
            return null;
        }

        /// <summary>
        /// The install file sits next to the executing assembly and the user file sits in the
        /// application-data folder. The user folder is created even when no user file exists. The
        /// install file replaces the whole dictionary, while the user file is merged into it
        /// setting by setting.
        /// </summary>
        private void Load()
        {
            string filename = "DesktopApp_ApiSettings.json";
            string startUpPath = new System.IO.FileInfo(Assembly.GetExecutingAssembly().Location).Directory.FullName;
            string appFolderBase = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string appFolder = "PrideNix/Data";
            string directory = $"{appFolderBase}/{appFolder}";
            string userFileName = $"{directory}/{filename}";
            string defaultFileName = $"{startUpPath}\\{filename}";

            if (!Directory.Exists(directory))
            {
                _logger.Info(() => "Configuration directory not found. creating directory " + directory);
                Directory.CreateDirectory(directory);
            }

            FileInfo defaultFileInfo = new FileInfo(defaultFileName);
            if (defaultFileInfo.Exists)
            {
                _logger.Info(() => "Loading default configuration file: " + defaultFileInfo.FullName);
                using (FileStream stream = File.OpenRead(defaultFileInfo.FullName))
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        var data = reader.ReadToEnd();
                        // A malformed install file is logged and leaves the settings empty, so
                        // every lookup returns its default.
                        try
                        {
                            var jsonSettings = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(data);
                            // An install file holding only "null" keeps the empty settings.
                            settings = jsonSettings ?? settings;
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex);
                        }
                    }
                }
            }
            else
            {
                _logger.Info(() => $"Default api configuration file '{defaultFileInfo.FullName}' not found using hardcoded dev. settings");
            }

            if (File.Exists(userFileName))
            {
                _logger.Info(() => $"loading configuration file {userFileName}");
                _logger.Warn(() => $"loading a override config file may prevent future instalations to change default settings");

                using (FileStream stream = File.OpenRead(userFileName))
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        var data = reader.ReadToEnd();
                        try
                        {
                            _logger.Info(() => "merging configuration from " + userFileName);
                            var jsonSettings = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(data);
                            if (settings == null)
                                settings = new Dictionary<string, Dictionary<string, object>>();

                            // Merging works per setting. Example: install
                            // {"A":{"Uri":"x","Version":"1"}} plus user {"A":{"Uri":"y"}} gives
                            // Uri y and Version 1.
                            foreach (string api in jsonSettings.Keys)
                            {
                                if (!settings.ContainsKey(api))
                                    settings.Add(api, new Dictionary<string, object>());

                                Dictionary<string, object> currentSettings = settings[api];
                                Dictionary<string, object> newSettings = jsonSettings[api];

                                foreach (string setting in newSettings.Keys)
                                {
                                    if (currentSettings.ContainsKey(setting))
                                        currentSettings[setting] = newSettings[setting];
                                    else
                                        currentSettings.Add(setting, newSettings[setting]);

                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes no file. It logs two warnings and returns true, so defaults added at runtime last
        /// only for the current process.
        /// </summary>
        private  bool Save()
        {
            _logger.Warn("An override configuration file will not be saved in a release build of desktop app!");
            _logger.Warn("Please check other warnigns to check if some api setting entry is missing from the instalation");
            return true;
        }
    }
}
