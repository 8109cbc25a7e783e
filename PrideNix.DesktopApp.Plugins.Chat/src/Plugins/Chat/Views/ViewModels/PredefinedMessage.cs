/*
 * A bindable pair of strings, a name and a template, whose setters raise PropertyChanged under
 * their own property names.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PrideNix.DesktopApp.Plugins.Chat.Views.ViewModels
{
    /// <summary>
    /// A named message template; $(Name) or $(Name{Label}) placeholders are filled when it is used.
    /// </summary>
    public class PredefinedMessage : INotifyPropertyChanged
    {
        private string _name;
        private string _template;

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Stored as written; the placeholders are not filled by this class.
        /// </summary>
        public string Template
        {
            get { return _template; }
            set { _template = value; OnPropertyChanged(); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
