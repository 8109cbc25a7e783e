/*
 * View model for one chat bubble, exposed to WPF bindings through change notifications. Raw
 * content may carry an [attach]code[/attach] tag. Setting Text keeps the raw string, strips the
 * tag for display and resets image detection. Reading ImageUrl then turns the code into a URL,
 * using templates from ChatPlugin's cached account data. Status and UnreadStatus decide which
 * delivery marks show and their colour, and each setter raises PropertyChanged for the computed
 * properties that read it. MarkAsRead reports read ids to the server through AmChatApi.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Plugins.Chat.Api;


namespace PrideNix.DesktopApp.Plugins.Chat.Views.ViewModels
{
    public class Message : INotifyPropertyChanged
    {
        /// <summary>
        /// Numeric order matters because the delivery-mark properties compare with &gt;=, so a new
        /// value's number decides which marks it shows.
        /// </summary>
        public enum MessageStatus
        {
            None = 0,
            Sent = 1,
            Dispatched = 2,
            Error = 3,
            Read = 4
        }

        public enum MessageUnreadStatus
        {
            UnRead = 0,
            Read = 1
        }

        /// <summary>
        /// "0" is the default id, and the single-message MarkAsRead skips messages still carrying
        /// it.
        /// </summary>
        private string _messageId = "0";
        private string _recipientAddress;
        private string _locationId;
        private bool _showDateTime = false;
        private bool _showBalloonPointer = false;
        /// <summary>
        /// Starts false rather than null, so HasImage is false until Text is first set; the Text
        /// setter resets it to null to force detection again.
        /// </summary>
        private bool? _hasImage = false;
        private string _imageUrl;
        private string _content = string.Empty;
        private string _text = string.Empty;
        private DateTime _timestamp = DateTime.Now;
        private MessageSide _side;
        private MessageStatus _status;
        private MessageUnreadStatus _unreadStatus;

        /// <summary>
        /// Captures the code between [attach] and [/attach], ignoring case. Text strips the whole
        /// tag, and the image helpers read group 1.
        /// </summary>
        private static Regex s_attachRegex = new Regex(@"\[attach\](.*)\[/attach\]", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private static Brush Black06Brush;
        private static Brush BlueReadBrush;

        /// <summary>
        /// All messages share these brushes: black at 60% opacity for unread marks, and a blue
        /// parsed from hex for read ones.
        /// </summary>
        static Message()
        {
            Black06Brush = new SolidColorBrush(Colors.Black);
            Black06Brush.Opacity = 0.6;
            BlueReadBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#0B6B91");
        }

        public Message()
        {
            this.Timestamp = System.DateTime.Now;
            this.Side = MessageSide.Me;
            this.Status = MessageStatus.None;
        }

        public Visibility SentStatusVisible
        {
            get
            {
                // Status values are ordered, so Dispatched and Read also show the sent mark, and an
                // Error shows none; marks appear only on messages that show the balloon pointer.
                return (Status >= MessageStatus.Sent && Status != MessageStatus.Error && ShowBalloonPointer) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Same rule as SentStatusVisible one step higher: shown for Dispatched and Read.
        /// </summary>
        public Visibility DispatchedStatusVisible
        {
            get
            {
                return (Status >= MessageStatus.Dispatched && Status != MessageStatus.Error && ShowBalloonPointer) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        [JsonIgnore]
        public Brush StatusColor
        {
            // Blue when either the delivery status or the unread status says Read, otherwise the
            // translucent black.
            get { return Status == MessageStatus.Read || UnreadStatus == MessageUnreadStatus.Read ? BlueReadBrush : Black06Brush; }
        }

        public string RecipientAddress
        {
            get
            {
                return _recipientAddress;
            }
            // Also refreshes AddressDescription, which embeds this address.
            set
            {
                _recipientAddress = value;
                this.OnPropertyChanged();
                this.OnPropertyChanged("AddressDescription");
            }
        }

        public string AddressDescription
        {
            get
            {
                // Only incoming messages (Side You) show a "from" line; outgoing ones return
                // empty.
                if (Side == MessageSide.You)
                    return "from " + this.RecipientAddress;

                return string.Empty;
            }
        }

        public string LocationId
        {
            get
            {
                return _locationId;
            }
            set
            {
                _locationId = value;
                this.OnPropertyChanged();
            }
        }

        public bool ShowDateTime
        {
            get { return _showDateTime; }
            set
            {
                _showDateTime = value;
                this.OnPropertyChanged();
            }
        }

        public bool ShowBalloonPointer
        {
            get { return _showBalloonPointer; }
            // The delivery marks depend on this flag, so their bindings are told to refresh.
            set
            {
                _showBalloonPointer = value;
                this.OnPropertyChanged();
                this.OnPropertyChanged("SentStatusVisible");
                this.OnPropertyChanged("DispatchedStatusVisible");
            }
        }

        public string MessageId
        {
            get
            {
                return _messageId;
            }
            set
            {
                _messageId = value;
                OnPropertyChanged();
            }
        }

        public Visibility ImageVisible
        {
            get
            {
                return this.HasImage ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility TextVisible
        {
            get
            {
                // Based on the text with attachment markup removed, so a message that is only an
                // attachment shows no text block.
                return _text.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool HasImage
        {
            get
            {
                // Detection is cached until Text changes; null content makes the comparison null,
                // which is stored as false.
                if (!_hasImage.HasValue)
                {
                    _hasImage = _content?.IndexOf("[attach]") > -1;
                }
                return _hasImage.Value;
            }
        }

        /// <summary>
        /// Gets as a side effect the image, so is me to call it when is needed to load the image
        /// </summary>
        public string ImageUrl
        {
            get
            {
                // For remote images the first read starts an asynchronous load and returns null;
                // the URL arrives later through a PropertyChanged for ImageUrl.
                if (_imageUrl == null && HasImage)
                {
                    LoadImageUrl();
                }

                return _imageUrl;
            }
        }

        /// <summary>
        /// Raw text including any attachment markup, as last passed to Text.
        /// </summary>
        public string Content
        {
            get
            {
                return _content;
            }
        }

        public bool HasContent
        {
            get
            {
                return !string.IsNullOrEmpty(_content);
            }
        }

        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                // Example: "[attach]42[/attach] hi" is kept unchanged as Content, Text becomes
                // "hi", and HasImage becomes true on its next read. All the notified properties
                // derive from the content, so each is refreshed.
                _content = value;
                _text = s_attachRegex.Replace(_content, "").Trim();
                _hasImage = null;

                OnPropertyChanged("Text");
                OnPropertyChanged("HasImage");
                OnPropertyChanged("ImageUrl");
                OnPropertyChanged("ImageVisible");
                OnPropertyChanged("TextVisible");
            }
        }

        public DateTime Timestamp
        {
            get
            {
                return _timestamp;
            }
            set
            {
                _timestamp = value;
                OnPropertyChanged();
                OnPropertyChanged("DateDescription");
            }
        }

        public string DateDescription
        {
            get
            {
                // Examples: 3.5 days ago gives "3 days ago", 1.5 days gives "Yesterday", 5 hours
                // gives "Today", more than 10 days gives the short date, and a future timestamp
                // gives "-".
                TimeSpan diff = System.DateTime.Now.Subtract(_timestamp);

                if (diff.TotalDays > 10)
                    return this._timestamp.ToShortDateString();

                if (diff.TotalDays > 2 && diff.TotalDays <= 10)
                    return string.Format("{0} days ago", (int)diff.TotalDays);

                if (diff.TotalDays > 1)
                    return "Yesterday";

                if (diff.TotalDays < 0)
                    return "-";

                return "Today";
            }
        }

        public MessageSide Side
        {
            get { return _side; }
            set
            {
                _side = value;
                OnPropertyChanged();
                OnPropertyChanged("AddressDescription");
            }
        }


        public MessageStatus Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
                OnPropertyChanged();
                // StatusColor and StatusText also derive from the status, so they are refreshed
                // along with the marks.
                OnPropertyChanged("SentStatusVisible");
                OnPropertyChanged("DispatchedStatusVisible");
                OnPropertyChanged("StatusColor");
                OnPropertyChanged("StatusText");
            }
        }

        public MessageUnreadStatus UnreadStatus
        {
            get
            {
                return _unreadStatus;
            }
            set
            {
                _unreadStatus = value;
                // Marking read also moves Status to Read through its setter, which refreshes the
                // marks and turns them blue.
                if (value == MessageUnreadStatus.Read)
                {
                    Status = MessageStatus.Read;
                }
                OnPropertyChanged();
            }
        }

        public string StatusText
        {
            get
            {
                // Only an error has status text; every other status shows nothing.
                if (this.Status == MessageStatus.Error)
                    return "error sending message";

                return string.Empty;
            }
        }

        #region Social Values
        /// <summary>
        /// Used when composing a group of messages sent at the same ttime toether.
        /// </summary>
        public List<string> InnerMessageIds { get; set; }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Methods
        /// <summary>
        /// Sends the read mark for one id through AmChatApi; the local unread state is updated by
        /// the instance MarkAsRead.
        /// </summary>
        public static void MarkAsRead(string messageId)
        {
            AmChatApi api = ApplicationController.Instance.GetApi<AmChatApi>();
            api.MarkAsRead(messageId);
        }

        /// <summary>
        /// Returns the captured attachment code, or null when the content holds no attach tag.
        /// </summary>
        public string GetImageCode()
        {
            Match attachMatch = s_attachRegex.Match(_content);
            if (attachMatch != null && attachMatch.Success)
            {
                return attachMatch.Groups[1].Value;
            }

            return null;
        }

        public void LoadImageUrl()
        {
            // Codes for local files are used as the URL as they are. Other codes are put into the
            // account's thumbnail template at "@DocumentID": for example, a template ending
            // "/@DocumentID/thumb" with code 42 gives "/42/thumb".
            Match attachMatch = s_attachRegex.Match(_content);
            if (attachMatch != null && attachMatch.Success)
            {
                string attachCode = attachMatch.Groups[1].Value;

                if (attachCode.StartsWith("file://"))
                {

                    this._imageUrl = attachCode;
                    OnPropertyChanged("ImageUrl");
                    return;
                }

                ChatPlugin chatPlugin = ApplicationController.Instance.GetPlugin<ChatPlugin>();

                chatPlugin.GetAttachToken().ContinueWith(task =>
                {
                    // This continuation may run off the UI thread, so PropertyChanged can be
                    // raised from a background thread. A failed request counts as no template.
                    string attachToken = task.Status == TaskStatus.RanToCompletion ? task.Result : null;

                    if (attachToken == null)
                    {
                        // Without a template a fixed placeholder image is shown, rather than
                        // leaving the URL null.
                        this._imageUrl = "http://images.example/uploads/no_image.png";
                    }
                    else
                    {
                        this._imageUrl = attachToken.Replace("@DocumentID", attachCode);
                    }

                    OnPropertyChanged("ImageUrl");
                });
            }
        }

        /// <summary>
        /// Works like LoadImageUrl, but awaits the full-size template and returns the URL. It
        /// returns null, not the placeholder, when there is no template or no attach tag.
        /// </summary>
        public async Task<string> GetImageUrl1x1()
        {
            Match attachMatch = s_attachRegex.Match(_content);
            if (attachMatch != null && attachMatch.Success)
            {
                string attachCode = attachMatch.Groups[1].Value;

                if (attachCode.StartsWith("file://"))
                {
                    return attachCode;
                }

                ChatPlugin chatPlugin = ApplicationController.Instance.GetPlugin<ChatPlugin>();
                string attachToken = await chatPlugin.GetAttachToken1x1();
                if(attachToken==null)
                {
                    return null;
                }
                return attachToken.Replace("@DocumentID", attachCode);
            }

            return null;
        }

        /// <summary>
        /// Mark the message as read in the server. If the message is composed by several messages, mark them all.
        /// </summary>
        public void MarkAsRead()
        {
            
            // A grouped message marks every inner id on the server, whatever its current unread
            // state, and sets the state to Read as each id is sent.
            if (InnerMessageIds != null)
            {
                // mark as read a group of several messages sent/received together
                foreach (string messageId in InnerMessageIds)
                {
                    MarkAsRead(messageId);
                    UnreadStatus = MessageUnreadStatus.Read;
                }
            }
            else
            {
                // mark as read a single message
                if (UnreadStatus == MessageUnreadStatus.UnRead && MessageId!="0")
                {
                    // Skipped when the message is already read or still carries the default id
                    // "0", so repeated calls send nothing more.
                    MarkAsRead(this.MessageId);
                    UnreadStatus = MessageUnreadStatus.Read;
                }
            }
        }
        #endregion
    }
}
