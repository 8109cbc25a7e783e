/*
 * Saves and loads objects as JSON in data_{key}.json files in the PrideNix/Data folder under
 * roaming application data, the same folder AppSettings uses for its settings file.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Threading;


namespace PrideNix.DesktopApp.Core.Local
{
    public class Storage
    {
		private Storage() { }
        private static ReaderWriterLock storageLocker = new ReaderWriterLock();

		public static async Task<T> ReadData<T>(string key)
		{
			var appPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			var dataPath = "PrideNix/Data";
			var directory = string.Format("{0}/{1}", appPath, dataPath);
			// The key is placed into the file name as given, so keys must be valid file name text.
			var filename = string.Format("{0}/{1}", directory, string.Format("data_{0}.json", key));
			if (File.Exists(filename))
			{
				using (FileStream fs = File.OpenRead(filename))
				{
					using (StreamReader reader = new StreamReader(fs))
					{
						var str = await reader.ReadToEndAsync();
						return JsonConvert.DeserializeObject<T>(str);
					}
				}
			}
			// A missing file yields default(T), which is null for reference types, rather than an
			// error.
			return default(T);
		}

		public static async Task StoreData(string key, object data)
		{
            var json = JsonConvert.SerializeObject(data);

			var appPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			var dataPath = "PrideNix/Data";
			var directory = string.Format("{0}/{1}", appPath, dataPath);
			if (!Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}

			var filename = string.Format("{0}/{1}", directory, string.Format("data_{0}.json", key));
			// FileMode.Create truncates an existing file, so each store replaces the previous data
			// for that key.
			using (FileStream fs = File.Open(filename, FileMode.Create))
			{
				using (StreamWriter sw = new StreamWriter(fs))
				{
					await sw.WriteAsync(json);
				}
			}
		}
	}
}
