/*
 * Star-style rating control whose integer Value drives the checked state of the toggle buttons in
 * its root grid. A button click sets Value from the button's Tag, and the property-changed
 * callback then checks the first Value buttons and clears the rest.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PrideNix.DesktopApp.Core.Views.Controls.Rating
{
    /// <summary>
    /// Interaction logic for FeedbackRating.xaml
    /// </summary>
    public partial class FeedbackRating : UserControl
    {
        /// <summary>
        /// Upper bound used by the Value setter's clamp.
        /// </summary>
        private int _max = 5;
        /// <summary>
        /// The rating, 0..5; bindable two-way.
        /// </summary>
        public static readonly DependencyProperty ValueProperty
        = DependencyProperty.Register(
            "Value",
            typeof(int),
            typeof(FeedbackRating),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(RatingChanged)));

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set {
                // The CLR setter clamps its input, so 7 is stored as 5 and -2 as 0.
                if (value < 0)
                {
                    SetValue(ValueProperty, 0);
                    return;
                }

                if (value > this._max)
                {
                    SetValue(ValueProperty, this._max);
                    return;
                }

                SetValue(ValueProperty, value); 
            }
        }

        private static void RatingChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var instance = sender as FeedbackRating;
            int rating = (int)e.NewValue;

            // Assumes the control's content is a Grid whose children, in order, are the rating
            // buttons; children that are not ToggleButtons are skipped but still count toward the
            // positions.
            var group = ((Grid)instance.Content).Children;

            ToggleButton btn = null;
            // With a rating of 3 and five buttons, buttons 0–2 are checked and buttons 3–4 are
            // cleared.
            for (var i = 0; i < rating; i++) //Set the value
            {
                btn = group[i] as ToggleButton;
                if (btn != null)
                    btn.IsChecked = true;
            }

            for (var i = rating; i < group.Count; i++) // Clear the rest
            {
                btn = group[i] as ToggleButton;
                if (btn != null)
                    btn.IsChecked = false;
            }
        }

        private void ClickEventHandler(object sender, RoutedEventArgs args)
        {
            // Each button's Tag holds its rating number as text; assigning it through Value
            // applies the clamp and triggers the callback that repaints every button.
            this.Value = int.Parse((sender as ToggleButton).Tag.ToString());
        }


        public FeedbackRating()
        {
            InitializeComponent();
        }
    }
}
