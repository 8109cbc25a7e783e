/*
 * Settings editor for a single NotificationSettings object that a parent supplies through a
 * dependency property. The property callback hands the object to the nested view model and only
 * then makes that model the DataContext. The view model listens to the object's own change events
 * and exposes derived enable flags, so dependent inputs switch on and off as Active, Position or
 * WillRetrigger change. Picking a sound from an open drop-down plays a preview.
 */
using PrideNix.DesktopApp.Core.Plugins.Notifications;
using PrideNix.DesktopApp.Core.Utils;
using System.Runtime.CompilerServices;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;

namespace PrideNix.DesktopApp.Core.Views.Controls
{
    /// <summary>
    /// Interaction logic for NotificationSettingsControl.xaml
    /// </summary>
    public partial class NotificationSettingsControl : UserControl
    {
        /// <summary>
        /// The change callback is what moves the supplied settings into the view model; a default
        /// value of null means no settings until a parent binds one.
        /// </summary>
        public static readonly DependencyProperty NotificationSettingsProperty = DependencyProperty.Register("NotificationSettings", typeof(NotificationSettings), typeof(NotificationSettingsControl), new PropertyMetadata(null, new PropertyChangedCallback(OnNotificationSettingsPropertyChanged)));

        public NotificationSettingsControl.Vm ViewModel { get; set; }

        public NotificationSettings NotificationSettings
        {
            get { return (NotificationSettings)GetValue(NotificationSettingsProperty); }
            set { SetValue(NotificationSettingsProperty, value); }
        }

        private static void OnNotificationSettingsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var instance = d as NotificationSettingsControl;
            // A null new value is ignored, so the view model keeps whatever settings it held
            // before and the DataContext is left unchanged.
            if (e.NewValue != null)
            {
                instance.ViewModel.NotificationSettings = (NotificationSettings)e.NewValue;
                instance.DataContext = instance.ViewModel;
            }
        }

        public NotificationSettingsControl()
        {
            InitializeComponent();
            // The view model starts with a default settings object, but it does not become the
            // DataContext until the dependency property receives a non-null value.
            this.ViewModel = new NotificationSettingsControl.Vm();
            this.Loaded += NotificationSettingsControl_Loaded;
        }

        private void NotificationSettingsControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            // Requiring the drop-down to be open means that selection changes made by bindings or
            // at load do not play a sound; only a user browsing the list hears a preview.
            if (comboBox.IsDropDownOpen)
            {
                PlaySound.PlayDefaultSound((string)comboBox.SelectedValue);
            }
        }

        public class Vm: INotifyPropertyChanged
        {
            private NotificationSettings _notificationSettings;

            public Vm()
            {
                this._notificationSettings = new NotificationSettings();
            }

            public NotificationSettings NotificationSettings
            {
                get { return _notificationSettings; }
                set
                {
                    // Swapping the handler from the old object to the new one means only the
                    // current settings object drives notifications, and a replaced object cannot
                    // keep raising them.
                    if (_notificationSettings != value)
                    {
                        if (_notificationSettings != null)
                        {
                            _notificationSettings.PropertyChanged -= _notificationSettings_PropertyChanged;
                        }
                        _notificationSettings = value;
                        if (value != null)
                        {
                            _notificationSettings.PropertyChanged += _notificationSettings_PropertyChanged;
                        }

                        // All four flags derive from the settings object, so replacing it requires
                        // every one of them to be re-read.
                        OnPropertyChanged(nameof(NotificationSettings));
                        OnPropertyChanged(nameof(RetriggerEnabled));
                        OnPropertyChanged(nameof(WillRetriggerEnabled));
                        OnPropertyChanged(nameof(ScreenPositionEnabled));
                        OnPropertyChanged(nameof(AnimateEnabled));
                    }
                }
            }

            private void _notificationSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Only these three properties feed the flags; any other change is ignored here.
                if (e.PropertyName == nameof(NotificationSettings.Active) ||
                    e.PropertyName == nameof(NotificationSettings.Position) ||
                    e.PropertyName == nameof(NotificationSettings.WillRetrigger)
                )
                {   
                    OnPropertyChanged(nameof(RetriggerEnabled));
                    OnPropertyChanged(nameof(WillRetriggerEnabled));
                    OnPropertyChanged(nameof(ScreenPositionEnabled));
                    OnPropertyChanged(nameof(AnimateEnabled));
                }
            }

            public bool AnimateEnabled {
                get {
                    // Animation applies only to centred, active notifications.
                    return (NotificationSettings.Position == NotificationPosition.Center) && (NotificationSettings.Active);
                }
            }

            public bool WillRetriggerEnabled
            {
                get
                {
                        // This is the exact complement of AnimateEnabled's position test: with
                        // Active true and Position Center, AnimateEnabled is true while this flag
                        // and RetriggerEnabled are false.
                        return (NotificationSettings.Position != NotificationPosition.Center) && (NotificationSettings.Active);
                }
            }

            public bool RetriggerEnabled
            {
                get
                {

                        // The retrigger options need the WillRetrigger box ticked and all the
                        // conditions of WillRetriggerEnabled.
                        return (NotificationSettings.WillRetrigger) && WillRetriggerEnabled;
                }
            }

            

            public bool ScreenPositionEnabled
            {
                get
                {
                        // Position choice is available only while notifications are active.
                        return (NotificationSettings.Active);
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public void OnPropertyChanged([CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
