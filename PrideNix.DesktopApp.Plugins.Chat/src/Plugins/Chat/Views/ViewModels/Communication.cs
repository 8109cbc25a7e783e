using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Plugins.Chat.Api;
using PrideNix.DesktopApp.Plugins.Chat.Models;

namespace PrideNix.DesktopApp.Plugins.Chat.Views.ViewModels
{
    /// <summary>
    /// A conversation with one person, one message group per address. Only the person and the
    /// unread count are kept in "chatdata"; the messages are read from the server again.
    /// </summary>
    public class Communication : INotifyPropertyChanged
    {
        private Person _person;
        private int? _unreadCount;
        private bool _detached;

        public Person Person
        {
            get { return _person; }
            set { _person = value; OnPropertyChanged(); }
        }

        [JsonIgnore]
        public ObservableCollection<MessageGroup> MessagesGroups { get; } = new ObservableCollection<MessageGroup>();

        public int? UnreadCount
        {
            get { return _unreadCount; }
            set { _unreadCount = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Set once the history has been read from the server.
        /// </summary>
        [JsonIgnore]
        public bool MessagesRead { get; set; }

        /// <summary>
        /// True while the conversation is shown in its own window.
        /// </summary>
        [JsonIgnore]
        public bool Detached
        {
            get { return _detached; }
            set { _detached = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Adds a group for the address unless it is empty or already has one.
        /// </summary>
        public async Task TryAddMessageGroup(string personId, string recipientAddress)
        {
            if (!string.IsNullOrEmpty(recipientAddress) && !MessagesGroups.Any(g => g.RecipientAddress == recipientAddress))
            {
                MessagesGroups.Add(new MessageGroup() { RecipientAddress = recipientAddress });
            }
        }

        public Task TryAddMessageGroup(PhoneInfoDto recipient)
        {
            return TryAddMessageGroup(Person.Id, recipient.RecipientAddressRaw);
        }

        /// <summary>
        /// Balloon pointers on the last message of each run from one side, dates on the first
        /// message of each day, and each group's count of unread messages from the person.
        /// </summary>
        public void UpdateMessageDisplayProperties()
        {
            foreach (var group in MessagesGroups)
            {
                var messages = group.Messages;
                for (int i = 0; i < messages.Count; i++)
                {
                    messages[i].ShowDateTime = i == 0 || messages[i - 1].Timestamp.Date != messages[i].Timestamp.Date;
                    messages[i].ShowBalloonPointer = i == messages.Count - 1 || messages[i + 1].Side != messages[i].Side;
                }
                group.Unread = group.UnreadMessages.Count();
            }
        }

        /// <summary>
        /// Puts the message in time order into the group of its address (the first group when it
        /// has none); a message whose server id is already there is not added twice.
        /// </summary>
        public async Task AddMessage(Message message)
        {
            await TryAddMessageGroup(Person.Id, message.RecipientAddress);
            var group = MessagesGroups.FirstOrDefault(g => g.RecipientAddress == message.RecipientAddress) ?? MessagesGroups.FirstOrDefault();
            if (group == null || (message.MessageId != "0" && group.Messages.Any(m => m.MessageId == message.MessageId)))
            {
                return;
            }

            group.Messages.Insert(group.Messages.Count(m => m.Timestamp <= message.Timestamp), message);
            UpdateMessageDisplayProperties();
        }

        public Message GetLastUnreadMessage()
        {
            return MessagesGroups.SelectMany(g => g.UnreadMessages)
                .OrderBy(m => m.Timestamp)
                .LastOrDefault();
        }

        /// <summary>
        /// Shows the message at once and sends it: with an image as MMS, on the "SMS" channel as a
        /// text message, otherwise as a message. Without a recipient the person's preferred phone
        /// is used. The message shows an error when the server refuses it.
        /// </summary>
        public async Task SendMessageAsync(string text, string recipient, string channel, string imagePath, string locationId)
        {
            recipient = recipient ?? Person.PreferredPhoneNumber;
            var message = new Message()
            {
                Side = MessageSide.Me,
                RecipientAddress = recipient,
                LocationId = locationId,
                Text = string.IsNullOrEmpty(imagePath) ? text : $"{text} [attach]{new Uri(imagePath).AbsoluteUri}[/attach]"
            };
            await AddMessage(message);

            var api = ApplicationController.Instance.GetApi<AmChatApi>();
            ApiResponse<CommunicationInfoModel> response;
            if (!string.IsNullOrEmpty(imagePath))
            {
                response = await api.SendMMS(new MessageMmsPostModel() { PersonId = Person.Id, RecipientAddress = recipient, TextContent = text, LocationId = locationId, Media = imagePath });
            }
            else if (channel == "SMS")
            {
                response = await api.SendSMS(new MessageSmsPostModel() { PersonId = Person.Id, RecipientAddress = recipient, TextContent = text, LocationId = locationId });
            }
            else
            {
                response = await api.Send(new MessagePostModel() { PersonId = Person.Id, RecipientAddress = recipient, TextContent = text, LocationId = locationId });
            }

            if (response.Ok)
            {
                message.MessageId = response.Data?.Id ?? message.MessageId;
                message.Status = Message.MessageStatus.Sent;
            }
            else
            {
                message.Status = Message.MessageStatus.Error;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
