/*
 * A dialog that edits two preference objects handed in by the caller: the chat availability,
 * exposed as Pref, and the text-notification level stored inside the general preferences. Call
 * SetChatPreferences after construction, because the view model starts with both objects null.
 * Swapping either object into the view model raises change events so the bindings reread it.
 * DetailsEnabled is derived from ShowTextMessageNotifications, and both are raised together
 * whenever that level changes. The close button only closes the window, so nothing is copied back
 * or discarded when it closes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using PrideNix.DesktopApp.Core.Models;

namespace PrideNix.DesktopApp.Plugins.Chat.Views
{
    /// <summary>
    /// Interaction logic for ChatPreferencesWindow.xaml
    /// </summary>
    public partial class ChatPreferencesWindow : MahApps.Metro.Controls.MetroWindow
    {
        public void SetChatPreferences(ChatPreferences pref, GeneralPreferences generalPreferences)
        {
            // Both objects are held by reference, so edits made in the window change the caller's
            // instances directly.
            ViewModel.Pref = pref;
            ViewModel.GeneralPreferences = generalPreferences;
        }
        #region Properties Accessors

        /// <summary>
        /// Private, so outside code reaches the view model only through SetChatPreferences.
        /// </summary>
        private VM ViewModel { get; set; }
        #endregion

        public ChatPreferencesWindow()
        {
            InitializeComponent();

            // Until SetChatPreferences runs, Pref and GeneralPreferences are null, so the level
            // reads as Always and DetailsEnabled is false.
            ViewModel = new VM();
            DataContext = ViewModel;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #region ChatAvailabilityOption
        /// <summary>
        /// Wraps one enum value for the ComboBox: Display is the enum name as text, and Value is
        /// the enum itself, which the binding compares.
        /// </summary>
        public class ChatAvailabilityOption
        {
            public ChatAvailabilityOption(ChatAvailabilityType type)
            {
                this.type = type;
            }
            public string Display { get { return type.ToString(); } }
            public ChatAvailabilityType Value { get { return type; } }

            private ChatAvailabilityType type;
        }
        #endregion

        #region VM
        class VM : INotifyPropertyChanged
        {
            private ChatPreferences pref;
            private GeneralPreferences generalPref;


            public ChatPreferences Pref
            {
                get
                {
                    return pref;
                }
                set
                {
                    // Raises only Pref, because DetailsEnabled and the notification level do not
                    // depend on this object.
                    pref = value;
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// The detail controls are enabled only at the OnSchedule level.
            /// </summary>
            public bool DetailsEnabled
            {
                get { return ShowTextMessageNotifications == ChatAvailabilityType.OnSchedule; }
            }

            public GeneralPreferences GeneralPreferences
            {
                get
                {
                    return generalPref;
                }
                set
                {
                    generalPref = value;
                    OnPropertyChanged();
                    // Replacing the preferences object changes the derived values too, so their
                    // bindings are refreshed here as well.
                    OnPropertyChanged("ShowTextMessageNotifications");
                    OnPropertyChanged("DetailsEnabled");
                }
            }

            public ChatAvailabilityType ShowTextMessageNotifications
            {
                get
                {
                    // Missing preferences or missing notification settings read as Always.
                    return GeneralPreferences?.notificationSettings?.showTextMessageNotifications ?? ChatAvailabilityType.Always;
                }
                set
                {
                    // With no GeneralPreferences, a selection is dropped and raises no change.
                    if (GeneralPreferences != null)
                    {
                        // The nested settings object is created on first use so a selection has
                        // somewhere to go. For example, with notificationSettings null, choosing
                        // OnSchedule creates it and stores OnSchedule, and DetailsEnabled becomes
                        // true.
                        if (GeneralPreferences.notificationSettings == null)
                        {
                            GeneralPreferences.notificationSettings = new GeneralNotificationSettings();
                        }
                        GeneralPreferences.notificationSettings.showTextMessageNotifications = value;
                        OnPropertyChanged();
                        OnPropertyChanged("DetailsEnabled");
                    }
                }
            }

            public List<ChatAvailabilityOption> TextNotificationsOptions
            {
                get
                {
                    // A new list is built on every read; the ComboBox matches items through
                    // SelectedValuePath=Value, not by instance.
                    return new List<ChatAvailabilityOption>
                    {
                        new ChatAvailabilityOption (ChatAvailabilityType.Always),
                        new ChatAvailabilityOption(ChatAvailabilityType.Never),
                        new ChatAvailabilityOption(ChatAvailabilityType.OnSchedule)
                    };
                }
            }

            /// <summary>
            /// CallerMemberName fills in the calling property's name when a setter calls this with
            /// no argument.
            /// </summary>
            protected void OnPropertyChanged([CallerMemberName]string property = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
            }
            public event PropertyChangedEventHandler PropertyChanged;
        }
        #endregion
    }
}
