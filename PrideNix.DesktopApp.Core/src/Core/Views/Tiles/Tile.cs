using MahApps.Metro.IconPacks;
using PrideNix.DesktopApp.Core.Controllers;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace PrideNix.DesktopApp.Core.Views.Tiles
{
    /// <summary>
    /// A tile of the start tab. It shows its icon, or its TileText markup when it has some and
    /// SwitchContent turned it over; a click goes to the Click handlers, or when there are none to
    /// the main window tab it names.
    /// </summary>
    public class Tile : INotifyPropertyChanged
    {
        private Color _background;
        private PackIconMaterialKind _icon;
        private string _title;
        private string _tileText;
        private TextAlignment _textAlignment = TextAlignment.Left;
        private bool _showText;

        public Color Background { get => _background; set { _background = value; OnPropertyChanged(); OnPropertyChanged(nameof(BackgroundBrush)); } }
        public Brush BackgroundBrush => new SolidColorBrush(Background);
        public HorizontalAlignment HorizontalTitleAlignment { get; set; }
        public VerticalAlignment VerticalTitleAlignment { get; set; }
        public TileSize Size { get; set; }
        public double Width => Size == TileSize.Big ? 310 : 150;
        public PackIconMaterialKind Icon { get => _icon; set { _icon = value; OnPropertyChanged(); } }
        public string Title { get => _title; set { _title = value; OnPropertyChanged(); } }
        public string MainWindowTab { get; set; }
        public int PreferedPosition { get; set; }
        public TextAlignment TextAlignment { get => _textAlignment; set { _textAlignment = value; OnPropertyChanged(); } }

        /// <summary>
        /// Markup as FormattedTextBehaviour reads it, without the root element.
        /// </summary>
        public string TileText
        {
            get => _tileText;
            set
            {
                _tileText = value;
                OnPropertyChanged();
                if (string.IsNullOrEmpty(value)) ShowText = false;
            }
        }

        public bool ShowText { get => _showText; private set { _showText = value; OnPropertyChanged(); OnPropertyChanged(nameof(ShowIcon)); } }
        public bool ShowIcon => !ShowText;

        public event RoutedEventHandler Click;

        public void OnClick(object sender, RoutedEventArgs e)
        {
            if (Click != null)
            {
                Click(sender, e);
            }
            else if (!string.IsNullOrEmpty(MainWindowTab))
            {
                ApplicationController.Instance.FireChangeScreenEvent(this, "MainWindow." + MainWindowTab);
            }
        }

        /// <summary>
        /// Flips between the icon and the text; a tile without text keeps its icon.
        /// </summary>
        public void SwitchContent()
        {
            ShowText = !ShowText && !string.IsNullOrEmpty(TileText);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
