// Stand-in for the MahApps.Metro library (not served by any package registry here): the smaller
// controls. MetroAnimatedTabControl is a TabControl without transitions; Tile is a Button with the
// Button look; ProgressRing draws a spinning dashed ring while IsActive (true by default) and nothing
// otherwise; ToggleSwitch is a ToggleButton drawn as a switch, with IsOn kept equal to IsChecked and
// the On/Off content (or label) shown beside it.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// Unlike MahApps.Metro, whose control animates the change from one tab's content to the next,
    /// this one switches tabs exactly as a plain TabControl does.
    /// </summary>
    public class MetroAnimatedTabControl : TabControl
    {
    }

    /// <summary>
    /// Unlike the MahApps.Metro Tile, this one has no Title or Count properties, so only the
    /// Button's own properties can be set.
    /// </summary>
    public class Tile : Button
    {
    }

    public class ProgressRing : Control
    {
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            nameof(IsActive), typeof(bool), typeof(ProgressRing), new PropertyMetadata(true));

        static ProgressRing()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ProgressRing), new FrameworkPropertyMetadata(typeof(ProgressRing)));
        }

        public bool IsActive { get => (bool)GetValue(IsActiveProperty); set => SetValue(IsActiveProperty, value); }
    }

    public class ToggleSwitch : ToggleButton
    {
        public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register(
            nameof(IsOn), typeof(bool), typeof(ToggleSwitch),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => d.SetCurrentValue(IsCheckedProperty, e.NewValue)));

        public static readonly DependencyProperty OnContentProperty = Register(nameof(OnContent), typeof(object));
        public static readonly DependencyProperty OffContentProperty = Register(nameof(OffContent), typeof(object));
        public static readonly DependencyProperty OnLabelProperty = Register(nameof(OnLabel), typeof(string));
        public static readonly DependencyProperty OffLabelProperty = Register(nameof(OffLabel), typeof(string));

        static ToggleSwitch()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToggleSwitch), new FrameworkPropertyMetadata(typeof(ToggleSwitch)));
        }

        public bool IsOn { get => (bool)GetValue(IsOnProperty); set => SetValue(IsOnProperty, value); }
        public object OnContent { get => GetValue(OnContentProperty); set => SetValue(OnContentProperty, value); }
        public object OffContent { get => GetValue(OffContentProperty); set => SetValue(OffContentProperty, value); }
        public string OnLabel { get => (string)GetValue(OnLabelProperty); set => SetValue(OnLabelProperty, value); }
        public string OffLabel { get => (string)GetValue(OffLabelProperty); set => SetValue(OffLabelProperty, value); }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            SetCurrentValue(IsOnProperty, true);
            UpdateContent();
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            SetCurrentValue(IsOnProperty, false);
            UpdateContent();
        }

        private static DependencyProperty Register(string name, System.Type type)
        {
            return DependencyProperty.Register(name, type, typeof(ToggleSwitch),
                new PropertyMetadata(null, (d, e) => ((ToggleSwitch)d).UpdateContent()));
        }

        private void UpdateContent()
        {
            SetCurrentValue(ContentProperty, IsChecked == true ? OnContent ?? OnLabel : OffContent ?? OffLabel);
        }
    }
}
