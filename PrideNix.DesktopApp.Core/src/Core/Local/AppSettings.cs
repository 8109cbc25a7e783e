using PrideNix.DesktopApp.Core.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace PrideNix.DesktopApp.Core.Local
{
	/// <summary>
	/// This is a singleton of settings that will be loaded/saved to DesktopApp_Settings.json
	/// </summary>
    public class AppSettings
    {
		// Public Constants
		#region CONSTANTS
		public const string UpdateUri = "UpdateUri";
		public const string Username = "UserName";
		public const string Password = "Password";
		public const string WebAppUrl = "WebAppUrl";
		public const string NotificationDuration = "NotificationDuration";
		public const string MachineName = "MachineName";
		public const string EnableTrace = "EnableTrace";
		public const string Labels = "Labels";
		public const string Market = "Market";
		public const string Title = "Title";
		public const string UId = "UId";
		public const string UIdBaseUrl = "UIdBaseUrl";
		public const string EnableMinimizeToTray = "EnableMinimizeToTray";
		public const string Office = "Office";
		#endregion

		/// <summary>
		/// Singleton instance of AppSettings
		/// </summary>
		public static AppSettings Instance
		{
			get
			{
				// Double-checked creation. Load runs inside the lock, and the instance is shared
				// only once it is loaded.
				if (_instance == null)
				{
					lock (_instanceLocker)
					{
						if (_instance == null)
						{
							var instance = new AppSettings();
							instance.Load();
							_instance = instance;
						}
					}
				}
				return _instance;
			}
		}

        // CTor.
        public AppSettings() { }

		/// <summary>
		/// Adds a default settings
		/// </summary>
		/// <param name="setting"></param>
		/// <param name="value"></param>
		public void AddDefaultSetting(string setting, object value)
		{
			// An existing key, even one loaded from a file, is never overwritten, so a user's
			// saved value beats the code default. The file is written only when a key is actually
			// added.
			if (!this.settings.ContainsKey(setting))
			{
				this.settings.Add(setting, value);
				this.Save();
			}
		}

		/// <summary>
		/// Adds a setting if the setting or key has not already been stored
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="setting"></param>
		/// <param name="value"></param>
		public void AddDefaultSetting<T>(string setting, T value)
		{
			if (!this.settings.ContainsKey(setting))
			{
				this.settings.Add(setting, value);
				this.Save();
			}
		}

		/// <summary>
		/// Saves a setting to this settings object
		/// </summary>
		/// <param name="setting"></param>
		/// <param name="value"></param>
		public void SaveSetting(string setting, object value)
		{
			// Every call writes the whole settings file. Calling this in a loop causes one disk
			// write per value.
			if (!this.settings.ContainsKey(setting))
			{
				this.settings.Add(setting, value);
			}
			else
			{
				this.settings[setting] = value;
			}
			this.Save();
		}

		/// <summary>
		/// Saves a setting to this settings object using the type attribute as the type to return
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="setting"></param>
		/// <param name="value"></param>
		public void SaveSetting<T>(string setting, T value)
		{
			if (!this.settings.ContainsKey(setting))
			{
				this.settings.Add(setting, value);
			}
			else
			{
				this.settings[setting] = value;
			}
			this.Save();
		}

		/// <summary>
		/// Gets a setting and attempts to convert the value into the specified type
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="setting"></param>
		/// <returns></returns>
		public T GetSetting<T>(string setting)
		{
			if (this.settings.ContainsKey(setting))
			{
				var settingValue = this.settings[setting];
                // Values read from JSON come back as Json.NET types: numbers are long or double,
                // and objects and arrays are JObject and JArray. A direct type test therefore
                // usually fails for int, and the value falls through to the conversions below.
                if (settingValue is T)
				{
					return (T)settingValue;
				}
				else if(settingValue is JToken)
				{
					try
					{
						return (T)((JToken)settingValue).ToObject(typeof(T));
					}
					catch { }
				}
				else
				{
					try
					{
                        // Any conversion failure is swallowed, and the caller gets default(T) just
                        // as if the key were missing. For example, asking for an int when the
                        // stored value is the string "abc" returns 0.
                        return (T)Convert.ChangeType(settingValue, typeof(T));
					}
					catch { }
				}
			}
			return default(T);
		}

		/// <summary>
		/// Gets a setting and attempts to deserialize it to the specified type
		/// </summary>
		/// <param name="api"></param>
		/// <param name="setting"></param>
		/// <returns></returns>
		public object GetSetting(Type api, string setting)
		{
			if (this.settings.ContainsKey(setting))
			{
				return this.settings[setting];
			}
			return null;
		}

		/// <summary>
		/// Acceptable Settings:
		/// UpdateUri: The uri of the app updater
		/// UserName: Application User Name - can save for subsequent launches
		/// Password: Application Password - can save for subsequent launches
		/// NotificationDuration: The time in seconds that a notification will be displayed to the user
		/// </summary>
		private Dictionary<string, object> settings = new Dictionary<string, object>();
		/// <summary>
		/// Settings are built in two passes: the defaults file next to the assembly replaces the
		/// whole dictionary, then the per-user file in the roaming profile overrides it key by key.
		/// Keys found only in the defaults survive the merge.
		/// </summary>
		private void Load()
		{
			var defaultFileName = "DesktopApp_Settings.json";
			var location = new FileInfo(Assembly.GetExecutingAssembly().Location);
			var path = location.Directory.FullName;
			var appPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			var dataPath = "PrideNix/Data";
			var directory = string.Format("{0}/{1}", appPath, dataPath);
			var filename = string.Format("{0}/{1}", directory, defaultFileName);

			// The defaults path is built with a backslash, while the profile paths use forward
			// slashes. Both are accepted on Windows.
			var defaultFilePath = $@"{path}\{defaultFileName}";

			if (!Directory.Exists(directory))
			{
				_logger.Info(()=>"Configuration directory not found. creating directory " + directory);
				Directory.CreateDirectory(directory);
			}

			var defaultFileInfo = new FileInfo(defaultFilePath);

			if (defaultFileInfo.Exists)
			{
				_logger.Info(()=>"Loading default configuration file: " + defaultFileInfo.FullName);

				using (FileStream fs = File.OpenRead(defaultFileInfo.FullName))
				{
					using (StreamReader reader = new StreamReader(fs))
					{
						var str = reader.ReadToEnd();

						try
						{
							var fileSettings = JsonConvert.DeserializeObject<Dictionary<string, object>>(str);
							// A defaults file containing only "null" keeps the empty settings.
							this.settings = fileSettings ?? this.settings;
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
				_logger.Info(()=>"Default api configuration file '" + defaultFileInfo.FullName + "' not found using hardcoded dev. settings");
			}

			if (File.Exists(filename))
			{
				_logger.Info(()=>"loading configuration file " + filename);

				using (FileStream fs = File.OpenRead(filename))
				{
					using (StreamReader reader = new StreamReader(fs))
					{
						var str = reader.ReadToEnd();
						try
						{
							_logger.Info(()=>"merging configuration from " + filename);

							Dictionary<string, object> fileSettings = JsonConvert.DeserializeObject<Dictionary<string, object>>(str);
							// This covers a null result from the defaults pass. A per-user file
							// that deserializes to null makes the loop below throw, and the catch
							// then logs the error.
							if (this.settings == null)
								this.settings = new Dictionary<string, object>();
							foreach (var k in fileSettings.Keys)
							{
								if (!this.settings.ContainsKey(k))
									this.settings.Add(k, fileSettings[k]);
								else
									this.settings[k] = fileSettings[k];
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
		private bool Save()
		{
            // The file is truncated and rewritten on every save, with no temp file. Save is not
            // under any lock.
            var json = JsonConvert.SerializeObject(this.settings);

			var appPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			var dataPath = "PrideNix/Data";
			var directory = string.Format("{0}/{1}", appPath, dataPath);
			var filename = string.Format("{0}/{1}", directory, "DesktopApp_Settings.json");
			if (!Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}

			using(FileStream fs = File.Open(filename, FileMode.Create))
			{
				using(StreamWriter sw = new StreamWriter(fs))
				{
					sw.Write(json);
				}
			}
			return true;
		}

		// Singleton Pattern
		private static Logger _logger = new Logger(typeof(AppSettings));
		private static object _instanceLocker = new object();
        private static AppSettings _instance = null;

	}
}
