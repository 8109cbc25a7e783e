// Stand-in for the MahApps.Metro library (not served by any package registry here): MetroWindow is a
// plain Window (system title bar) whose template shows RightWindowCommands in a strip above the
// content and lays Flyouts over the content. A mouse press outside an open flyout that is not pinned
// closes it; an open modal flyout dims the content behind it. SaveWindowPosition is only a flag: this
// stand-in stores no window placement.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty RightWindowCommandsProperty = DependencyProperty.Register(
            nameof(RightWindowCommands), typeof(WindowCommands), typeof(MetroWindow));

        public static readonly DependencyProperty FlyoutsProperty = DependencyProperty.Register(
            nameof(Flyouts), typeof(FlyoutsControl), typeof(MetroWindow));

        public static readonly DependencyProperty SaveWindowPositionProperty = DependencyProperty.Register(
            nameof(SaveWindowPosition), typeof(bool), typeof(MetroWindow), new PropertyMetadata(false));

        static MetroWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MetroWindow), new FrameworkPropertyMetadata(typeof(MetroWindow)));
        }

        public WindowCommands RightWindowCommands
        {
            get => (WindowCommands)GetValue(RightWindowCommandsProperty);
            set => SetValue(RightWindowCommandsProperty, value);
        }

        public FlyoutsControl Flyouts
        {
            get => (FlyoutsControl)GetValue(FlyoutsProperty);
            set => SetValue(FlyoutsProperty, value);
        }

        public bool SaveWindowPosition
        {
            get => (bool)GetValue(SaveWindowPositionProperty);
            set => SetValue(SaveWindowPositionProperty, value);
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            var source = e.OriginalSource as DependencyObject;
            foreach (var flyout in OpenFlyouts().Where(f => !f.IsPinned).ToList())
            {
                if (!IsInside(source, flyout))
                {
                    flyout.SetCurrentValue(Flyout.IsOpenProperty, false);
                }
            }
        }

        /// <summary>Shows the dimming layer of the template while a modal flyout is open.</summary>
        internal void UpdateFlyoutOverlay()
        {
            if (GetTemplateChild("PART_FlyoutOverlay") is UIElement overlay)
            {
                overlay.Visibility = OpenFlyouts().Any(f => f.IsModal) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private System.Collections.Generic.IEnumerable<Flyout> OpenFlyouts()
        {
            return Flyouts == null ? Enumerable.Empty<Flyout>() : Flyouts.Items.OfType<Flyout>().Where(f => f.IsOpen);
        }

        private static bool IsInside(DependencyObject element, Flyout flyout)
        {
            for (var current = element; current != null; current = TreeHelper.GetParentObject(current))
            {
                if (current == flyout) return true;
            }
            return false;
        }
    }

    /// <summary>Buttons shown in a row at the top right of a MetroWindow.</summary>
    public class WindowCommands : ItemsControl
    {
        public WindowCommands()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            ItemsPanel = new ItemsPanelTemplate(panel);
        }
    }
}
