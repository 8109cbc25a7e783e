using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Core.Local;
using PrideNix.DesktopApp.Core.Logging;
using PrideNix.DesktopApp.Core.Models;
using PrideNix.DesktopApp.Core.Utils;
using PrideNix.DesktopApp.Core.Views;
using PrideNix.DesktopApp.Core.Views.Menus;
using PrideNix.DesktopApp.Core.Views.Notifications;
using PrideNix.DesktopApp.Core.Views.Tiles;
using PrideNix.DesktopApp.Plugins.Chat;
using PrideNix.DesktopApp.Plugins.Chat.Api;
using PrideNix.DesktopApp.Plugins.Chat.Models;
using PrideNix.DesktopApp.Plugins.Chat.Views.Controls;
using PrideNix.DesktopApp.Plugins.Chat.Views.ViewModels;
using MahApps.Metro.IconPacks;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Media;

namespace PrideNix.DesktopApp.Core.Controllers
{
   /// <summary>
   /// Controller for the chat plugin. Handles storage and retrieval of conversations, interactions with the api and managing the UI elements.
   /// This class is a singleton since there should only be one instance of a ChatController for the whole application.
   /// </summary>
   public class ChatController : ControllerBase
   {
      private static Logger _logger = new Logger(typeof(ChatController));

      private static ChatController _chatController = null;
      private static object instanceLocker = new object();
      private System.Timers.Timer _refreshTilesTimer;

      public Tile PluginMainTile { get; set; }

      public static ChatController Instance
      {
         get
         {
            // Double-checked locking creates the single instance lazily. The constructor
            // subscribes to application and notification events, so the first access wires up
            // those handlers.
            if (_chatController == null)
            {
               lock (instanceLocker)
               {
                  if (_chatController == null)
                  {
                     _chatController = new ChatController();
                  }
               }
            }

            return _chatController;
         }
      }

      public override void Init()
      {
         base.Init();
         var mainMenu = ApplicationController.Instance.GetController<MainMenuController>();
         var tilesController = ApplicationController.Instance.GetController<ApplicationTilesController>();

         mainMenu.AddMenuItem(new ApplicationTabSelectMenuItem()
         {
            Label = "Chat",
            TabName = "Chat",
            Icon = PackIconMaterialKind.Chat,
            IconColor = Color.FromRgb(0, 93, 255)
         });

         // Plugin tile creation
         PluginMainTile = new Tile
         {
            Background = Colors.BlueViolet,
            HorizontalTitleAlignment = HorizontalAlignment.Center,
            VerticalTitleAlignment = VerticalAlignment.Top,
            Size = TileSize.Small,
            Icon = PackIconMaterialKind.CommentQuote,
            Title = "Chat",
            MainWindowTab = "Chat",
            PreferedPosition = 4
         };

         tilesController.Items.Add(PluginMainTile);

         // Server settings sync and conversation restore run in the background, so Init returns
         // before either finishes. The unread check runs only after restore, so people already
         // restored are matched rather than started again.
         Task.Run(SyncChatServerSettings);
         // Restore previous conversations
         Task.Run(async () =>
         {
            await RestoreLocalData();

            // Passing false skips fetching unread message bodies here; only counts and the tile
            // are refreshed at startup.
            await CheckUnreadMessages(false);
         });
         TryInitRefreshChatTilesTimer();
      }

      private async Task SyncChatServerSettings()
      {
         _logger.Info("Syncing chat settings with server settings");
         var api = ApplicationController.Instance.GetApi<AmProviderServicesApi>();
         if (api != null)
         {
            var generalPreferences = await api.GetGeneralPreferences();
            // ShowTextMessages is only overwritten when the server answers with notification
            // settings; otherwise the local value stays.
            if (generalPreferences.Ok)
            {
               if (generalPreferences?.Data?.notificationSettings != null)
               {
                  _logger.Info($"Server showTextMessageNotifications {generalPreferences.Data.notificationSettings.showTextMessageNotifications}");
                  ApplicationController.Instance.GetPlugin<ChatPlugin>().Settings.ShowTextMessages = generalPreferences.Data.notificationSettings.showTextMessageNotifications;
                  _logger.Info($"Server chat settings applied");
               }
            }
         }
      }

      public void TryInitRefreshChatTilesTimer()
      {
         if (_refreshTilesTimer == null)
         {
            // Every 5 minutes unread counts are rechecked, and counts cleared on the server are
            // reset locally. The null check keeps repeated calls from adding a second timer.
            _refreshTilesTimer = new System.Timers.Timer(TimeSpan.FromMinutes(5).TotalMilliseconds);
            _refreshTilesTimer.Elapsed += RefreshChatTiles;
            _refreshTilesTimer.Start();
         }
      }

      /// <summary>
      /// The timer raises Elapsed on a thread-pool thread, and as an async void handler, exceptions
      /// from CheckUnreadMessages are not caught here.
      /// </summary>
      private async void RefreshChatTiles(object sender, ElapsedEventArgs e)
      {
         _logger.Info("Refreshing chat tiles unread messages...");
         await CheckUnreadMessages(false, true);
      }

      public async Task ClearLocalData()
      {
         //Application dispatch is needed for collection as it updates UI but runs in a background thread elsewhere, interfering with syncing.
         await ApplicationController.Instance.CheckAndInvokeAsync(async () =>
         {
            Communications.Clear();
            await SaveLocalData();
         });
      }

      public async Task SaveLocalData()
      {
         await Storage.StoreData("chatdata", Communications);
      }

      public async Task RestoreLocalData()
      {
         try
         {
            _logger.Info(() => "reading previous opened chat conversations");
            var data = await Storage.ReadData<List<Communication>>("chatdata");
            if (data != null)
            {
               foreach (var comm in data)
               {
                  // We pass false to tellthe system that we do not need to re read the messages as we already have them cached
                  await TryStartCommunication(comm.Person.Id, false);
               }
            }
         }
         catch (Exception ex)
         {
            _logger.Error(ex);
         }
      }

      private ChatController()
      {
         this.ActiveCommunications = new List<Communication>();
         this.Communications = new CommunicationCollection();
         this.Communications.CollectionChanged += Communications_CollectionChanged;
         ApplicationController.Instance.NotificationEvent += NotificationEvent_MessageReceived;
         ApplicationController.Instance.ApplicationEvent += CommunicationChanged_ApplicationEvent;
      }

      [ApplicationEventFilter("SelectedCommunicationChanged")]
      void CommunicationChanged_ApplicationEvent(object sender, ApplicationEventArgs args)
      {
         Communication communication = null;
         Message newMessage = null;
         if (args.Data is SelectedCommunicationChangedEventArgs data)
         {
            communication = data.Communication;
            newMessage = data.NewMessageAdded;
         }
         else
         {
            communication = args.Data as Communication;
         }

         if (communication != null)
         {
            // A separate chat window titled "Chat with Last, First" takes priority; when one is
            // found and activated, the flyout is not opened.
            if (WindowUtils.FindAndActivateWindow($"Chat with {communication.Person.LastName}, {communication.Person.FirstName}"))
            {
               return;
            }

            var chatFlyout = ApplicationController.Instance.GetView<ChatMessagesFlyout>("MainWindowFlyout");
            var mainwindow = ApplicationController.Instance.MainWindow;
            if (chatFlyout != null)
            {
               mainwindow.ShowWindow();
               // This call is not awaited, so the flyout is set up and shown while the history may
               // still be loading.
               TryUpdateMessages(communication);
               chatFlyout.FlyoutTitle = $"{communication.Person.LastName}, {communication.Person.FirstName}";
               chatFlyout.SetCommunication(communication, newMessage);
               mainwindow.ShowFlyout(chatFlyout.ViewId);
            }
         }

      }

      private async void Communications_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
      {
         await SaveLocalData();
      }

      public CommunicationCollection Communications { get; private set; }

      public List<Communication> ActiveCommunications { get; set; }

      public async Task CheckUnreadMessages(bool updateComms = true, bool checkStartedComms = false)
      {
         Message lastUnreadMessage = null;
         Communication lastUnreadMessageComm = null;

         var api = ApplicationController.Instance.GetApi<AmChatApi>();
         var data = await api.GetClientsWithNewMessages();
         if (data.Ok)
         {
            foreach (var c in data.Data)
            {
               int count = 0;
               if (c.UnreadMessageCounts != null && c.UnreadMessageCounts.Count > 0)
               {
                  // Per-recipient counts are strings, parsed as decimal and summed, then cast to
                  // int. For example "2" and "3" give 5. A string that does not parse throws and
                  // aborts the whole check.
                  count = (int)c.UnreadMessageCounts.Sum(m => decimal.Parse(m.UnreadMessagesCount));
               }
               else if (!string.IsNullOrEmpty(c.UnreadMessagesCount))
               {
                  count = int.Parse(c.UnreadMessagesCount);
               }

               if (count > 0)
               {
                  var existingCommunications = Communications.Where(communication => communication.Person.Id == c.PersonId);
                  var comm = existingCommunications.FirstOrDefault();
                  if (comm != null)
                  {
                     comm.UnreadCount = count;

                     if (updateComms)
                     {
                        var unreadMessages = await api.GetUnreadMessages(comm.Person.Id);
                        if (unreadMessages.Ok)
                        {
                           MergeMessages(comm, unreadMessages.Data);
                        }
                     }
                  }
                  else
                  {
                     // We pass false to indicate that we want to delay reading messages and only snapshot the current state
                     // and possibly refresh more recent messages later when the window is visible
                     comm = await TryStartCommunication(c.PersonId, false);
                     // Since we passed readMessages false and did not update messages we now need to add the unread count
                     comm.UnreadCount = count;
                  }

                  // With several unread people, the tile ends up showing whichever one comes last
                  // in the server list.
                  lastUnreadMessage = comm.GetLastUnreadMessage();
                  lastUnreadMessageComm = comm;
               }
            }

            // Reset the unread count of conversations that no longer have unread messages on the server
            if (checkStartedComms)
            {
               // A conversation still counted as unread locally is reset to 0, group counts
               // included, only when the server's list of people with new messages no longer
               // contains it. This only happens when checkStartedComms is set, as the 5-minute
               // timer does.
               foreach (var comm in Communications.Where(c => c.UnreadCount > 0).Where(c => !data.Data.Exists(d => c.Person.Id == d.PersonId)))
               {
                  comm.UnreadCount = 0;
                  foreach (var group in comm.MessagesGroups)
                  {
                     group.Unread = 0;
                  }
               }
            }
         }
         // Update chat tile with new message info
         if (lastUnreadMessage != null && lastUnreadMessageComm != null && lastUnreadMessageComm.Person != null)
         {
            // Names and text are entity-encoded because the tile text is markup with <b> tags. For
            // example "a<b" becomes "a&lt;b", so user text cannot inject markup.
            PluginMainTile.TileText = $"<b>[{EncodeMarkup(lastUnreadMessageComm.Person.LastName)}, {EncodeMarkup(lastUnreadMessageComm.Person.FirstName)}]</b>: {EncodeMarkup(lastUnreadMessage.Text)}";
         }
      }

      private static string EncodeMarkup(string value)
      {
         if (value == null)
         {
            return null;
         }

         // "&" is replaced first so that the entities added by the later replacements are not
         // escaped a second time.
         return value.Replace("&", "&amp;")
                     .Replace("\"", "&quot;")
                     .Replace("'", "&apos;")
                     .Replace(">", "&gt;")
                     .Replace("<", "&lt;");
      }

      public bool HasCommunication(string personId)
      {
         var existingCommunications = Communications.Where(communication => communication.Person.Id == personId);
         return (existingCommunications.FirstOrDefault() != null);
      }

      public Communication GetCommunicationByPersonId(string personId)
      {
         var existingCommunications = Communications.Where(communication => communication.Person.Id == personId);
         return existingCommunications.FirstOrDefault();
      }

      public async Task<string> GetPersonIdFromCommunicationId(string commId)
      {
         var recipientApiResp = await ApplicationController.Instance.GetApi<AmChatApi>().GetMessage(commId);
         if (recipientApiResp.Ok)
         {
            return recipientApiResp.Data.PersonId;
         }

         return null;
      }

      [NotificationEventFilter("TextMessage")]
      [NotificationEventFilter("ChatMessage")]
      [NotificationEventFilter("MultiMediaMessage")]
      private async void NotificationEvent_MessageReceived(object sender, NotificationEventArgs args)
      {
         var api = ApplicationController.Instance.GetApi<AmChatApi>();
         var notification = args.Notification;
         if (notification != null)
         {
            try
            {
               ApplicationController.Instance.CheckAndInvoke(async () =>
               {
                  _logger.Info(() => "Received message, getting communication info");
                  var notificationMessage = notification.GetDataAs<ITextMessage>();

                  // ChatMessage notifications carry the communication id in "data > Id", possibly without the "M." prefix
                  if (notification.Type == "ChatMessage")
                  {
                     var notificationId = ExpandoObjectUtils.TryGetValue<string>(notification.Data, "Id");
                     if (notificationId != null)
                     {
                        // Normalises the id to carry the "M." prefix so that GetMessage receives
                        // the same form for every notification type. For example "123" becomes
                        // "M.123", and "M.123" stays unchanged.
                        notificationMessage.CommunicationId = notificationId.StartsWith("M.") ? notificationId : "M." + notificationId;
                     }
                  }

                  var message = await api.GetMessage(notificationMessage.CommunicationId);
                  _logger.Trace(() => $"Message from {message?.Data?.PersonId} {message?.Data?.LastName}");
                  if (!message.Ok || message.Data == null)
                  {
                     return;
                  }
                  if (notification.Hidden)
                  {
                     _logger.Warn(() => "Message Notification is Marked as hidden");
                  }

                  // We do not filter this way since we want ot update the list of communications on parties that are already in our list even for the hidden notifications
                  var hasComms = HasCommunication(message.Data.PersonId);

                  var chatMessage = new Message()
                  {
                     MessageId = notificationMessage.CommunicationId,
                     Side = (message.Data.ToPractice ? MessageSide.You : MessageSide.Me),
                     Text = notificationMessage.Message,
                     Timestamp = message.Data.Sent,
                     RecipientAddress = notificationMessage.ToFrom
                  };

                  Communication comm = null;
                  // Add the message as long as the notification is not hidden or hidden but there are already communications with this party (we just want to snap latest messages in the list not actually show a notification)
                  if (!notification.Hidden || hasComms)
                  {
                     comm = await TryStartCommunication(message.Data.PersonId);
                     await comm.AddMessage(chatMessage);
                  }

                  if (comm != null && chatMessage.Side == MessageSide.You && !notification.Hidden)
                  {
                     // Only messages with Side You (sent to the practice) from notifications
                     // that are not hidden raise the unread count and the tile text. A null count
                     // starts at 0, so the first such message gives 1.
                     comm.UnreadCount = comm.UnreadCount.GetValueOrDefault() + 1;

                     string notificationMessageText = (notification.Type == "MultiMediaMessage" || chatMessage.HasImage) ? "Sent an attachment" : notificationMessage.Message.Replace("&", "&amp;")
                                                                                                                                                                           .Replace("\"", "&quot;")
                                                                                                                                                                           .Replace("'", "&apos;")
                                                                                                                                                                           .Replace(">", "&gt;")
                                                                                                                                                                           .Replace("<", "&lt;");

                     PluginMainTile.TileText = $"<b>[{EncodeMarkup(notificationMessage.LastName)}, {EncodeMarkup(notificationMessage.FirstName)}]</b>: {notificationMessageText}";
                     var isActive = WindowUtils.WindowIsActive($"Chat with {comm.Person.LastName}, {comm.Person.FirstName}");
                     var isVisible = false;
                     var chatFlyout = ApplicationController.Instance.GetView<ChatMessagesFlyout>("MainWindowFlyout");
                     if (chatFlyout != null)
                     {
                        // The flyout counts as showing this chat only if its title matches the
                        // person, it is visible, and the main window is active. If any of these
                        // fails, a toast may still be shown.
                        isVisible = chatFlyout.FlyoutTitle == $"{comm.Person.LastName}, {comm.Person.FirstName}";
                        isVisible &= chatFlyout.IsVisible;
                        isVisible &= WindowUtils.MainWindowIsActive();
                     }

                     if (!isActive && !isVisible)
                     {
                        _logger.Debug(() => "trying to show notification");
                        var windowGlassColor = SystemParameters.WindowGlassColor;

                        var foreground = ColorUtils.FindBestContrast(windowGlassColor);

                        var plugin = ApplicationController.Instance.GetPlugin<ChatPlugin>();
                        plugin.GetChatNotificationSettings();

                        var availability = plugin.Settings.Availability;
                        var showTextMessages = plugin.Settings.ShowTextMessages;

                        // Whether the toast appears depends on the availability settings combined
                        // with the server-synced ShowTextMessages flag. When the check fails, the
                        // message is still merged and counted, and only the toast is skipped.
                        if (availability.CheckAvailability(showTextMessages))
                        {
                           _logger.Debug(() => "Showing notification!");
                           var desktopNotification = await ApplicationController.Instance.ShowNotification(
                              notification.NotificationId,
                              $"<b>[{EncodeMarkup(notificationMessage.LastName)}, {EncodeMarkup(notificationMessage.FirstName)}]</b>: {notificationMessageText}",
                              ToastNotificationType.Error,
                              foreground,
                              windowGlassColor,
                              PackIconMaterialKind.CommentQuote,
                              ApplicationController.Instance.GetPlugin<ChatPlugin>().GetChatNotificationSettings()
                           );

                           if (desktopNotification != null)
                           {
                              // Clicking the toast raises SelectedCommunicationChanged with this
                              // conversation and message, which opens the chat window or flyout
                              // through CommunicationChanged_ApplicationEvent.
                              desktopNotification.MouseUp += (s, e) =>
                              {
                                 ApplicationController.Instance.FireApplicationEvent(this, new ApplicationEventArgs<SelectedCommunicationChangedEventArgs>("SelectedCommunicationChanged")
                                 {
                                    Data = new SelectedCommunicationChangedEventArgs()
                                    {
                                       Communication = comm,
                                       NewMessageAdded = chatMessage
                                    }
                                 });
                              };
                           }
                        }
                        else
                        {
                           _logger.Info(() => $"Chat is configured as silent ignoring notification");
                        }
                     }
                     else
                     {
                        _logger.Info(() => $"Chat message notification not shown as chat window is visible");
                     }
                  }
               });
            }
            catch (Exception ex)
            {
               _logger.Error("Error showing notification and integrating chat message");
               _logger.Error(ex);
            }
         }
      }

      public void MergeMessages(Communication comm, List<CommunicationInfoModel> messages)
      {
         if (messages != null)
         {
            // Messages are added oldest first by Sent. Each add is dispatched to the UI thread, so
            // AddMessage may run after this method has returned.
            foreach (var m in messages.OrderBy(m => m.Sent))
            {
               // A message counts as unread only when its Read date has year 1900 and IsRead is
               // false. Any other Read date marks it read.
               var unreadStatus = m.Read.Year == 1900 && !m.IsRead ? Message.MessageUnreadStatus.UnRead : Message.MessageUnreadStatus.Read;
               // Both branches give Read, so every merged message gets Status Read whatever its
               // unread state.
               var messageStatus = unreadStatus == Message.MessageUnreadStatus.Read ? Message.MessageStatus.Read : Message.MessageStatus.Read;

               var chatMessage = new Message()
               {
                  MessageId = m.Id.ToString(),
                  Side = (m.ToPractice ? MessageSide.You : MessageSide.Me),
                  Text = m.Content,
                  Timestamp = m.Sent,
                  RecipientAddress = m.RecipientAddress,
                  Status = messageStatus,
                  UnreadStatus = unreadStatus,
               };

               ApplicationController.Instance.CheckAndInvoke(async () =>
               {
                  await comm.AddMessage(chatMessage);
               });
            }
         }
      }

      public async Task TryUpdateMessages(Communication comm)
      {
         var api = ApplicationController.Instance.GetApi<AmChatApi>();
         // Full history is loaded only once per conversation; MessagesRead is set only after a
         // successful person-data fetch, so a failed fetch is retried on the next selection.
         if (!comm.MessagesRead)
         {
            var data = await api.GetPersonData(comm.Person.Id);
            if (data.Ok)
            {
               // Add the default recipient in case we have no communication info
               await comm.TryAddMessageGroup(comm.Person.Id, data.Data.GetPhoneNumber());
               foreach (var r in data.Data.ListOfRecipients)
               {
                  comm.TryAddMessageGroup(r);
               }

               ApplicationController.Instance.CheckAndInvoke(() =>
               {
                  comm.Person.PreferredPhoneNumber = data.Data.GetPhoneNumber();
                  comm.Person.FirstName = data.Data.FirstName;
                  comm.Person.LastName = data.Data.LastName;
               });
               if (data.Data != null && data.Data.CommunicationsExchanged != null)
               {
                  MergeMessages(comm, data.Data.CommunicationsExchanged);
               }

               comm.MessagesRead = true;
            }
            comm.UpdateMessageDisplayProperties();
         }
      }

      // This prevents data inconsistency when 2 notifications come at the same time (for same personId) and the getter for that personId was not notified yet by CollectionChanged 
      // since the first couroutine awaited before adding to Communications, the second enter the function and found there were no Communication yet and also started adding to Communications causing data inconsistencies
      private readonly ConcurrentDictionary<string, SemaphoreSlim> _commsInProgress = new ConcurrentDictionary<string, SemaphoreSlim>();
      public async Task<Communication> TryStartCommunication(string personId, bool readMessages = true)
      {
         // Ensure only one thread is updating the conversation for a given communication (despite avoiding duplicates in the collection)
         SemaphoreSlim semaphore;
         Task wait;
         // The semaphore is taken and its wait queued under the same lock as its removal below, so
         // no caller can get hold of a semaphore that is being removed and disposed.
         lock (_commsInProgress)
         {
            semaphore = _commsInProgress.GetOrAdd(personId, new SemaphoreSlim(1));
            wait = semaphore.WaitAsync();
         }
         try
         {
            // The lookup and insert below run under this per-person lock, so two simultaneous
            // notifications for one person cannot both find no conversation and both add one.
            await wait;

            var existingCommunications = Communications.Where(communication => communication.Person.Id == personId);
            var api = ApplicationController.Instance.GetApi<AmChatApi>();

            var existingCommunication = existingCommunications.FirstOrDefault();
            if (existingCommunication == null)
            {
               var comm = new Communication()
               {
                  Person = new Person()
                  {
                     Id = personId
                  }
               };

               var data = await api.GetPersonData(personId, readMessages);
               if (data.Ok)
               {
                  // Add the default recipient in case we have no communication info
                  await comm.TryAddMessageGroup(personId, data.Data.GetPhoneNumber());
                  foreach (var r in data.Data.ListOfRecipients)
                  {
                     comm.TryAddMessageGroup(r);
                  }

                  comm.MessagesRead = readMessages;

                  ApplicationController.Instance.CheckAndInvoke(() =>
                  {
                     comm.Person.PreferredPhoneNumber = data.Data.GetPhoneNumber();
                     comm.Person.FirstName = data.Data.FirstName;
                     comm.Person.LastName = data.Data.LastName;
                  });
                  if (data.Data != null && data.Data.CommunicationsExchanged != null)
                  {
                     MergeMessages(comm, data.Data.CommunicationsExchanged);
                  }

                  comm.UpdateMessageDisplayProperties();

                  // A new conversation is only put into Communications when at least one message
                  // group was created. It is still returned either way, so callers get an object
                  // that may not be in the collection.
                  if (comm.MessagesGroups.Count > 0)
                  {
                     ApplicationController.Instance.CheckAndInvoke(() =>
                     {
                        // Adding raises CollectionChanged, which saves all conversations under
                        // "chatdata". The add is dispatched to the UI thread because the
                        // collection is bound to views.
                        Communications.Add(comm); // This will autosave the collection
                     });
                  }
               }

               return comm;
            }
            else
            {
               var comm = existingCommunication;

               // An existing conversation with no message groups, for example one restored from
               // local data, is filled from the server here. Conversations that already have
               // groups are left as they are.
               if (comm.MessagesGroups.Count == 0)
               {
                  var data = await api.GetPersonData(personId, readMessages);

                  if (data.Ok)
                  {
                     // Add the default recipient in case we have no communication info
                     await comm.TryAddMessageGroup(personId, data.Data.GetPhoneNumber());

                     foreach (var r in data.Data.ListOfRecipients)
                     {
                        comm.TryAddMessageGroup(r);
                     }

                     comm.MessagesRead = readMessages;

                     ApplicationController.Instance.CheckAndInvoke(() =>
                     {
                        comm.Person.PreferredPhoneNumber = data.Data.GetPhoneNumber();
                        comm.Person.FirstName = data.Data.FirstName;
                        comm.Person.LastName = data.Data.LastName;
                     });

                     if (data.Data != null && data.Data.CommunicationsExchanged != null)
                     {
                        MergeMessages(comm, data.Data.CommunicationsExchanged);
                     }
                  }
               }
               comm.UpdateMessageDisplayProperties();
            }

            return existingCommunication;
         }
         finally
         {
            lock (_commsInProgress)
            {
               semaphore.Release();
               // Release has already run, so a count of 1 means no caller is waiting on this
               // semaphore; the entry is removed and disposed. A later call for the same person
               // creates a fresh one through GetOrAdd.
               if (semaphore.CurrentCount == 1) // No other thread is waiting
               {
                  if (_commsInProgress.TryRemove(personId, out var item))
                  {
                     item.Dispose();
                  }
               }
            }
         }
      }
   }
}
