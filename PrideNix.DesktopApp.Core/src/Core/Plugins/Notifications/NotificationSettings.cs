/*
 * Holds one notification's user settings: label, sound, retrigger value and flag, active and
 * animate switches, and screen position. Every setter raises PropertyChanged so WPF bindings stay
 * current. The position is stored once as an enum but is also exposed as five boolean flags for
 * radio buttons. Each flag setter first clears the field, then sets Position, which raises change
 * for Position and all five flags. CheckPosition then puts back BottomRight when nothing is left
 * selected.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using PrideNix.DesktopApp.Core.Utils;

namespace PrideNix.DesktopApp.Core.Plugins.Notifications
{
    /// <summary>
    /// Each property raises a change only when its value actually differs, so bindings update
    /// without loops.
    /// </summary>
    public class NotificationSettings: INotifyPropertyChanged
    {
        /// <summary>
        /// These are the values a freshly constructed notification starts with, such as the one
        /// AddNotificationSettings creates before assigning its label and position.
        /// </summary>
        private string _label = "My Notification";
        private string _sound = PlaySound.None;
        private int _retrigger = 5;
        private Boolean _willRetrigger = true;
        private bool _active = true;
        private Boolean _animate = true;
        /// <summary>
        /// This attribute is on the public field; the Position property is still serialized, and
        /// the boolean position flags below are skipped.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public NotificationPosition _position;

        public String Label
        {
            get
            {
                return _label;
            }
            set
            {
                // String inequality compares by value, so assigning an equal string held in a
                // different instance raises nothing.
                if(_label!=value)
                {
                    _label = value;
                    OnPropertyChanged();
                }
            }
        }
        public string Sound
        {
            get
            {
                return _sound;
            }
            set
            {
                if(_sound!=value)
                {
                    _sound = value;
                    OnPropertyChanged();
                }
            }
        }
        public int Retrigger
        {
            get
            {
                return _retrigger;
            }
            set
            {
                if(_retrigger!=value)
                {
                    _retrigger = value;
                    OnPropertyChanged();
                }
            }
        }
        public Boolean WillRetrigger
        {
            get
            {
                return _willRetrigger;
            }
            set
            {
                if(_willRetrigger!=value)
                {
                    _willRetrigger = value;
                    OnPropertyChanged();
                }
            }
        }
        public Boolean Active
        {
            get
            {
                return _active;
            } set
            {
                if(_active!=value)
                {
                    _active = value;
                    OnPropertyChanged();
                }
            }
        }
        public Boolean Animate
        {
            get
            {
                return _animate;
            }
            set
            {
                if (_animate != value)
                {
                    _animate = value;
                    OnPropertyChanged();
                }
            }
        }

        

        /// <summary>
        /// Raises change for every position flag so radio buttons bound to them all refresh
        /// together.
        /// </summary>
        public NotificationPosition Position
        {
            get
            {
                return _position;
            }
            set
            {
                // Assigning the position it already has does nothing at all, which is why the flag
                // setters reset the field to None before calling this.
                if(_position!=value)
                {
                    _position = value;
                    OnPropertyChanged();
                    // These literal names must match the flag property names exactly; renaming a
                    // flag would silently leave its radio button stale.
                    OnPropertyChanged("Position_TopLeft");
                    OnPropertyChanged("Position_TopRight");
                    OnPropertyChanged("Position_BottomLeft");
                    OnPropertyChanged("Position_BottomRight");
                    OnPropertyChanged("Position_Center");
                }
            }
        }


        [Newtonsoft.Json.JsonIgnore]
        public Boolean Position_TopLeft
        {
            get
            {
                return _position==NotificationPosition.TopLeft;
            }
            set
            {
                // Cleared first so that setting the same position again still changes the value
                // and raises its notifications; unsetting a flag that is not the current position
                // leaves the current one.
                if(value || _position == NotificationPosition.TopLeft)
                {
                    // This writes the field, not the property, so the passing None value raises no
                    // event and never reaches a binding.
                    _position = NotificationPosition.None;
                }
                if(value)
                {
                    Position = NotificationPosition.TopLeft;
                }
                // If the flag was unset leaving no position, it falls back to bottom right, so one
                // position is always selected.
                CheckPosition();
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public Boolean Position_TopRight
        {
            get
            {
                return _position == NotificationPosition.TopRight;
            }
            set
            {
                // Same pattern as the top left flag. For example, if the position is TopLeft and
                // this is set true, the field becomes None. Position is then set to TopRight,
                // which raises six notifications, and CheckPosition finds nothing to do.
                if (value || _position == NotificationPosition.TopRight)
                {
                    _position = NotificationPosition.None;
                }
                if (value)
                {
                    Position = NotificationPosition.TopRight;
                }
                CheckPosition();
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public Boolean Position_BottomLeft
        {
            get
            {
                return _position == NotificationPosition.BottomLeft;
            }
            set
            {
                if (value || _position == NotificationPosition.BottomLeft)
                {
                    _position = NotificationPosition.None;
                }
                if (value)
                {
                    Position = NotificationPosition.BottomLeft;
                }
                CheckPosition();
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public Boolean Position_BottomRight
        {
            get
            {
                return _position == NotificationPosition.BottomRight;
            }
            set
            {
                // Example of unsetting the current flag: with the position at BottomRight and this
                // set false, the field becomes None and no new value follows. CheckPosition
                // restores BottomRight, and because the field differed, notifications fire, so the
                // radio button shows checked again.
                if (value || _position == NotificationPosition.BottomRight)
                {
                    _position = NotificationPosition.None;
                }
                if (value)
                {
                    Position = NotificationPosition.BottomRight;
                }
                CheckPosition();
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public Boolean Position_Center
        {
            get
            {
                return _position == NotificationPosition.Center;
            }
            set
            {
                // Setting false on a flag that is not the current position skips both branches,
                // leaving the position unchanged and raising nothing.
                if (value || _position == NotificationPosition.Center)
                {
                    _position = NotificationPosition.None;
                }
                if (value)
                {
                    Position = NotificationPosition.Center;
                }
                CheckPosition();
            }
        }

        /// <summary>
        /// Guarantees a notification never stays with None as its position.
        /// </summary>
        private void CheckPosition()
        {
            if(_position==NotificationPosition.None)
            {
                // This goes through the property rather than the field so that all five flags
                // raise their change notifications.
                Position = NotificationPosition.BottomRight;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called without an argument, CallerMemberName fills in the calling property's name; only
        /// the Position setter passes names explicitly, one for each flag.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers the null check skips the call; handlers otherwise run on the
            // same thread that set the property.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
