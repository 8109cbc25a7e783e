/*
 * Models a user's chat notification preferences and decides whether a text notification may be
 * shown now. CheckAvailability takes the display mode and returns a fixed answer for Never or
 * Always. For OnSchedule it hands off to CheckSchedule, which finds today's entry in the
 * Availability list and tests the current clock time against that entry's ChatTimeAvailability
 * window. ChatAvailability and ChatTimeAvailability are the nested list items. Every class raises
 * PropertyChanged from each setter, so bindings refresh on any assignment, including one that
 * stores an unchanged value.
 */
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace PrideNix.DesktopApp.Core.Models
{
    public class ChatPreferences : INotifyPropertyChanged
    {
        private bool allowTextNotifications;
        private List<ChatAvailability> availability;

        /// <summary>
        /// An enum value outside the three cases falls to the default branch and allows the
        /// notification, as does a call with no argument; AllowTextNotifications is not read here.
        /// </summary>
        public bool CheckAvailability(ChatAvailabilityType showTextNotifications = ChatAvailabilityType.Always)
        {
            switch (showTextNotifications)
            {
                case ChatAvailabilityType.Never:
                    return false;
                case ChatAvailabilityType.Always:
                    return true;
                case ChatAvailabilityType.OnSchedule:
                    return CheckSchedule();
                default:
                    return true;
            }
        }
        /// <summary>
        /// Availability must be non-null, since foreach over a null list throws. Returns true when
        /// no entry names today, so a missing day never blocks. If several entries name today, the
        /// first one that is inactive or has parseable times decides at once. An entry whose times
        /// don't parse is skipped and the next one is tried.
        /// </summary>
        public bool CheckSchedule()
        {
            // Search for today within availability
            foreach (var day in Availability)
            {
                // The DayOfWeek enum's ToString gives the English name, such as "Monday", so
                // stored values must be English day names, in any letter case.
                if (string.Equals(day.DayOfWeek, DateTime.Today.DayOfWeek.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    // Active = client can receive notifications today in this time slot
                    if (day.TimeAvailability.Active == false)
                        return false;

                    string start = day.TimeAvailability.TimeStart;
                    string end = day.TimeAvailability.TimeEnd;

                    // Parse StartTime
                    if (DateTime.TryParse(start, out DateTime startTime)
                        // Parse EndTime
                        && DateTime.TryParse(end, out DateTime endTime))
                    {
                        // Both bounds are inclusive, and a time-only string parses onto today's
                        // date using the current culture. With "09:00" to "17:00", 12:30 gives
                        // true and 17:30 gives false. A start later than the end matches no
                        // moment.
                        return (DateTime.Now >= startTime && DateTime.Now <= endTime);
                    }
                }
            }

            // default
            return true;
        }

        [Newtonsoft.Json.JsonProperty("allowTextNotifications")]
        public bool AllowTextNotifications
        {
            get { return allowTextNotifications; }
            set
            {
                allowTextNotifications = value;
                OnPropertyChanged();
            }
        }

        [JsonProperty("availability")]
        public List<ChatAvailability> Availability
        {
            get { return availability; }
            set
            {
                availability = value;
                OnPropertyChanged();
            }
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling setter's name, so each setter can call this
        /// without arguments.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        #endregion
    }

    public class ChatAvailability : INotifyPropertyChanged
    {
        private string dayOfWeek;
        private ChatTimeAvailability timeAvailability;

        [JsonProperty("dayOfWeek")]
        public string DayOfWeek
        {
            get { return dayOfWeek; }
            set
            {
                dayOfWeek = value;
                OnPropertyChanged();
            }
        }

        [JsonProperty("timeAvailability")]
        public ChatTimeAvailability TimeAvailability
        {
            get { return timeAvailability; }
            set
            {
                timeAvailability = value;
                OnPropertyChanged();
            }
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        #endregion
    }

    /// <summary>
    /// CheckSchedule reads only Active, TimeStart and TimeEnd; no shown code parses the display
    /// strings.
    /// </summary>
    public class ChatTimeAvailability : INotifyPropertyChanged
    {
        private string timeStart;
        private string timeEnd;
        private string displayTimeStart;
        private string displayTimeEnd;
        private bool active;

        [JsonProperty("timeStart")]
        public string TimeStart
        {
            get { return timeStart; }
            set
            {
                timeStart = value;
                OnPropertyChanged();
            }
        }

        [JsonProperty("timeEnd")]
        public string TimeEnd
        {
            get { return timeEnd; }
            set
            {
                timeEnd = value;
                OnPropertyChanged();
            }
        }

        [JsonProperty("displayTimeStart")]
        public string DisplayTimeStart
        {
            get { return displayTimeStart; }
            set
            {
                displayTimeStart = value;
                OnPropertyChanged();
            }
        }

        [JsonProperty("displayTimeEnd")]
        public string DisplayTimeEnd
        {
            get { return displayTimeEnd; }
            set
            {
                displayTimeEnd = value;
                OnPropertyChanged();
            }
        }

        [JsonProperty("active")]
        public bool Active
        {
            get { return active; }
            set
            {
                active = value;
                OnPropertyChanged();
            }
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        #endregion
    }
}
