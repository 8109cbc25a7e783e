/*
 * Persists two chat preferences in the shared plugin settings store, keyed by this plugin type and
 * the property name. Each getter first registers a default and then reads. Each setter writes and
 * raises PropertyChanged only when the new value differs from the stored one. The default
 * working-hours preferences are built once per settings instance, on first need.
 */
using System;
using System.Collections.Generic;

using PrideNix.DesktopApp.Core.Plugins;
using PrideNix.DesktopApp.Core.Plugins.Notifications;
using PrideNix.DesktopApp.Core.Models;

namespace PrideNix.DesktopApp.Plugins.Chat
{
    public class ChatPluginSettings : PluginSettings
    {
        public ChatPluginSettings()
            : base (typeof(ChatPlugin))
        {

        }

        public ChatAvailabilityType ShowTextMessages
        {
            get
            {
                // The default is registered on every read, so the first read of a fresh store
                // yields Always; it is stored as the enum and read back as an int.
                PluginSettingsStore.Instance.AddDefaultSetting(PluginType, nameof(ShowTextMessages), ChatAvailabilityType.Always);
                return (ChatAvailabilityType)PluginSettingsStore.Instance.GetPluginSetting<int>(PluginType, nameof(ShowTextMessages));
            }
            set
            {
                // Comparing before writing means that setting the current value neither touches
                // the store nor raises PropertyChanged.
                if (PluginSettingsStore.Instance.GetPluginSetting<int>(PluginType, nameof(ShowTextMessages)) != (int)value)
                {
                    PluginSettingsStore.Instance.SetPluginSetting(PluginType, nameof(ShowTextMessages), (int)value);
                    OnPropertyChanged(nameof(ShowTextMessages));
                }
            }
        }

        /// <summary>
        /// Enum.GetValues yields the seven DayOfWeek values, so every day gets an entry named like
        /// "Monday" that is active from 9:00 to 17:00. The times are kept both in 24-hour form and
        /// as display text.
        /// </summary>
        private List<ChatAvailability> BuildDefaultAvailability()
        {
            List<ChatAvailability> availabilities = new List<ChatAvailability>();
            foreach (DayOfWeek enumDay in Enum.GetValues(typeof(DayOfWeek)))
            {
                availabilities.Add(new ChatAvailability
                {
                    DayOfWeek = enumDay.ToString(),
                    TimeAvailability = new ChatTimeAvailability
                    {
                        Active = true,
                        TimeStart = "9:00",
                        TimeEnd = "17:00",
                        DisplayTimeStart = "9:00 AM",
                        DisplayTimeEnd = "5:00 PM"
                    }
                });
            }

            return availabilities;
        }

        private ChatPreferences _defaultPreferences;
        private object _defaultPreferencesLocker = new object();

        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the defaults are built,
        /// and the inner test stops two threads that both saw null from building twice.
        /// </summary>
        private ChatPreferences GetDefaultPreferences()
        {
            // Expensive generation, so do it on demand
            if (_defaultPreferences == null)
            {
                lock (_defaultPreferencesLocker)
                {
                    if (_defaultPreferences == null)
                    {
                        _defaultPreferences = new ChatPreferences();
                        _defaultPreferences.Availability = BuildDefaultAvailability();
                    }
                }
            }

            return _defaultPreferences;
        }

        public ChatPreferences Availability
        {
            get
            {
                // The same cached default instance is offered on every read, so it is not rebuilt
                // each time.
                PluginSettingsStore.Instance.AddDefaultSetting(PluginType, nameof(Availability), GetDefaultPreferences());
                return PluginSettingsStore.Instance.GetPluginSetting<ChatPreferences>(PluginType, nameof(Availability));
            }
            set
            {
                ChatPreferences settingValue = PluginSettingsStore.Instance.GetPluginSetting<ChatPreferences>(PluginType, nameof(Availability));
                // Only a value that != reports as different from the stored one is written and
                // announced.
                if (settingValue != value)
                {
                    PluginSettingsStore.Instance.SetPluginSetting(PluginType, nameof(Availability), value);
                    OnPropertyChanged(nameof(Availability));
                }
            }
        }
    }
}
