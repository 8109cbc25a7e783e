// Stand-in for the MahApps.Metro library (not served by any package registry here): a Flyout is a
// panel with a header and a close button, laid over the right side of the MetroWindow's content. It
// is visible only while IsOpen (no slide animation). IsPinned = false lets a mouse press outside it
// close it; IsModal dims the window content while it is open.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MahApps.Metro.Controls
{
    public enum Position { Right }

    public enum FlyoutTheme { Adapt }

    /// <summary>Holds a window's flyouts, all stacked in one cell over the content.</summary>
    public class FlyoutsControl : ItemsControl
    {
        public FlyoutsControl()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Grid)));
        }
    }

    public class Flyout : HeaderedContentControl
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(Flyout),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnOpenOrModalChanged));

        public static readonly DependencyProperty IsModalProperty = DependencyProperty.Register(
            nameof(IsModal), typeof(bool), typeof(Flyout), new PropertyMetadata(false, OnOpenOrModalChanged));

        public static readonly DependencyProperty IsPinnedProperty = DependencyProperty.Register(
            nameof(IsPinned), typeof(bool), typeof(Flyout), new PropertyMetadata(true));

        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(
            nameof(Position), typeof(Position), typeof(Flyout), new PropertyMetadata(Position.Right));

        public static readonly DependencyProperty ThemeProperty = DependencyProperty.Register(
            nameof(Theme), typeof(FlyoutTheme), typeof(Flyout), new PropertyMetadata(FlyoutTheme.Adapt));

        static Flyout()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Flyout), new FrameworkPropertyMetadata(typeof(Flyout)));
        }

        public Flyout()
        {
            Visibility = Visibility.Collapsed;
        }

        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }

        public bool IsModal { get => (bool)GetValue(IsModalProperty); set => SetValue(IsModalProperty, value); }

        public bool IsPinned { get => (bool)GetValue(IsPinnedProperty); set => SetValue(IsPinnedProperty, value); }

        public Position Position { get => (Position)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }

        public FlyoutTheme Theme { get => (FlyoutTheme)GetValue(ThemeProperty); set => SetValue(ThemeProperty, value); }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_CloseButton") is ButtonBase close)
            {
                close.Click += (s, e) => SetCurrentValue(IsOpenProperty, false);
            }
        }

        private static void OnOpenOrModalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var flyout = (Flyout)d;
            flyout.Visibility = flyout.IsOpen ? Visibility.Visible : Visibility.Collapsed;
            flyout.TryFindParent<MetroWindow>()?.UpdateFlyoutOverlay();
        }
    }
}
