// Stand-in for the MahApps.Metro.IconPacks library (not served by any package registry here):
// PackIconMaterial draws no Material glyph; it shows the first letter of its Kind in its Foreground,
// scaled to its size (16 x 16 when no size is given). Kind None draws nothing.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/iconpacks", "MahApps.Metro.IconPacks")]

namespace MahApps.Metro.IconPacks
{
    public class PackIconMaterial : Control
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconMaterialKind), typeof(PackIconMaterial),
            new FrameworkPropertyMetadata(PackIconMaterialKind.None, FrameworkPropertyMetadataOptions.AffectsRender));

        static PackIconMaterial()
        {
            // Foreground changes must repaint too (Control does not mark it AffectsRender).
            ForegroundProperty.OverrideMetadata(typeof(PackIconMaterial),
                new FrameworkPropertyMetadata(SystemColors.ControlTextBrush,
                    FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.AffectsRender));
        }

        public PackIconMaterialKind Kind
        {
            get => (PackIconMaterialKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return new Size(Math.Min(16, constraint.Width), Math.Min(16, constraint.Height));
        }

        protected override void OnRender(DrawingContext dc)
        {
            var size = Math.Min(ActualWidth, ActualHeight);
            if (Kind == PackIconMaterialKind.None || size <= 0) return;
            var text = new FormattedText(Kind.ToString().Substring(0, 1), CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight, new Typeface("Segoe UI"), size * 0.9, Foreground,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);
            dc.DrawText(text, new Point((ActualWidth - text.Width) / 2, (ActualHeight - text.Height) / 2));
        }
    }
}
