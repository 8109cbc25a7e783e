/*
 * Holds a person's id, names and preferred phone as strings; each setter stores the value and
 * raises PropertyChanged with its own property name, so bound views refresh. Setting a value equal
 * to the current one still notifies.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PrideNix.DesktopApp.Plugins.Chat.Views.ViewModels
{
    /// <summary>
    /// The client of a conversation; names and phone are filled from the server after it starts.
    /// </summary>
    public class Person : INotifyPropertyChanged
    {
        private string _id;
        private string _firstName;
        private string _lastName;
        private string _preferredPhoneNumber;

        public string Id
        {
            get { return _id; }
            set { _id = value; OnPropertyChanged(); }
        }

        public string FirstName
        {
            get { return _firstName; }
            set { _firstName = value; OnPropertyChanged(); }
        }

        public string LastName
        {
            get { return _lastName; }
            set { _lastName = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Communication.SendMessageAsync falls back to this when it is given no recipient, so a
        /// null here with no recipient leaves the sent message without an address.
        /// </summary>
        public string PreferredPhoneNumber
        {
            get { return _preferredPhoneNumber; }
            set { _preferredPhoneNumber = value; OnPropertyChanged(); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
