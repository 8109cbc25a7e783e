using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PrideNix.DesktopApp.Plugins.Chat.Views.ViewModels
{
    /// <summary>
    /// The messages of a conversation exchanged with one address of the person, in time order.
    /// </summary>
    public class MessageGroup : INotifyPropertyChanged
    {
        private string _recipientAddress;
        private int _unread;

        public string RecipientAddress
        {
            get { return _recipientAddress; }
            set { _recipientAddress = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Messages from the person not read yet.
        /// </summary>
        public int Unread
        {
            get { return _unread; }
            set { _unread = value; OnPropertyChanged(); }
        }

        public MessageCollection Messages { get; } = new MessageCollection();

        /// <summary>
        /// The messages from the person that are not read yet.
        /// </summary>
        public IEnumerable<Message> UnreadMessages => Messages.Where(m => m.Side == MessageSide.You && m.UnreadStatus == Message.MessageUnreadStatus.UnRead);

        /// <summary>
        /// Marks the person's unread messages read on the server.
        /// </summary>
        public void MarkAsRead()
        {
            foreach (var message in UnreadMessages.ToList())
            {
                message.MarkAsRead();
            }
            Unread = 0;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
