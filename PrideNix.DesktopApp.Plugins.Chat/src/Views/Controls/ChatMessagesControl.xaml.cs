/*
 * Hosts the chat message view: a nested Vm wraps the shown Communication and its selected
 * MessageGroup and tells the XAML bindings when they change, while the control's code-behind
 * handles keys, clicks, scrolling and reading. SetCommunication is the entry point: it hands the
 * communication to Vm, whose setter moves the PropertyChanged subscription, selects the first
 * group and notifies the bindings. The control then picks a tab, and ViewModel_PropertyChanged
 * moves the control's own subscriptions to the new communication. A faded background image is
 * built from the application's Market value and rebuilt on each "Market" change while the control
 * is loaded.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Local;
using PrideNix.DesktopApp.Plugins.Chat.Views.ViewModels;
using MahApps.Metro.Controls;

namespace PrideNix.DesktopApp.Views.Controls
{
    /// <summary>
    /// Логика взаимодействия для ChatMessagesControl.xaml
    /// </summary>
    public partial class ChatMessagesControl : UserControl
    {
        /// <summary>
        /// Binding source for the XAML; every derived property reads _communication, so a change to
        /// it or to the selected group raises all the dependent names.
        /// </summary>
        public class Vm : INotifyPropertyChanged
        {
            private Communication _communication;

            private MessageGroup _selectedMessageGroup;
            
            public Vm()
            {

            }

            /// <summary>
            /// Hidden rather than Collapsed, so the control keeps its layout space while nothing is
            /// shown.
            /// </summary>
            public Visibility Visible
            {
                get
                {
                    if (_communication != null)
                        return Visibility.Visible;
                    return Visibility.Hidden;
                }
            }

            /// <summary>
            /// With no communication the getter reports true and the setter does nothing. Only a
            /// real communication stores the flag, and the arrow is refreshed with it.
            /// </summary>
            public bool Detached
            {
                get
                {
                    if (_communication == null)
                        return true;
                    return _communication.Detached;
                }
                set
                {
                    if (_communication != null)
                    {
                        _communication.Detached = value;
                        OnPropertyChanged(nameof(Detached));
                        OnPropertyChanged(nameof(ShowDetachArrow));
                    }

                }
            }

            public bool ShowDetachArrow
            {
                get { return !Detached; }
            }

            /// <summary>
            /// True when there is nothing to send to: no communication, no or zero groups, or no
            /// selected group.
            /// </summary>
            public bool NoRecipients
            {
                get
                {
                    return _communication == null ||
                        _communication.MessagesGroups == null ||
                        _communication.MessagesGroups.Count == 0 ||
                        SelectedMessageGroup == null;
                }
            }

            public Communication Communication
            {
                get { return _communication; }
                // The handler is removed from the old communication before the swap, so a replaced
                // communication no longer drives this Vm's notifications.
                set
                {
                    if(_communication != null)
                    {
                        _communication.PropertyChanged -= _communication_PropertyChanged;
                    }
                    _communication = value;
                    if (_communication != null)
                    {
                        _communication.PropertyChanged += _communication_PropertyChanged;
                    }
                    // Visible, ShowDetachArrow and Detached all depend on _communication, so each
                    // is raised after the swap.
                    OnPropertyChanged(nameof(Communication));
                    OnPropertyChanged(nameof(Visible));
                    OnPropertyChanged(nameof(ShowDetachArrow));
                    OnPropertyChanged(nameof(Detached));

                    // Selects the first group, or null when there is no communication or it has no
                    // groups.
                    SelectedMessageGroup = _communication?.MessagesGroups?.FirstOrDefault();
                }
            }

            /// <summary>
            /// Forwards a Detached change made on the communication itself (for example by another
            /// window sharing it) to this Vm's bindings.
            /// </summary>
            private void _communication_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(Detached))
                {
                    OnPropertyChanged(nameof(Detached));
                    OnPropertyChanged(nameof(ShowDetachArrow));
                }
            }

            /// <summary>
            /// The setter raises even when the value is unchanged, and also refreshes the
            /// properties that depend on having a group.
            /// </summary>
            public MessageGroup SelectedMessageGroup
            {
                get { return _selectedMessageGroup; }
                set
                {
                    _selectedMessageGroup = value;
                    OnPropertyChanged(nameof(SelectedMessageGroup));
                    OnPropertyChanged(nameof(ShowDetachArrow));
                    OnPropertyChanged(nameof(Detached));
                    OnPropertyChanged(nameof(NoRecipients));
                }
            }

            protected void OnPropertyChanged(string property)
            {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
            }

            public event PropertyChangedEventHandler PropertyChanged;
        }


        /// <summary>
        /// Set once in the constructor and used as DataContext, so XAML bindings resolve against
        /// Vm.
        /// </summary>
        public Vm ViewModel { get; set; }

        /// <summary>
        /// Pass-through to Vm.Detached, which only stores the value when a communication is set.
        /// </summary>
        public bool Detached
        {
            get { return ViewModel.Detached; }
            set { ViewModel.Detached = value; }
        }
        public ChatMessagesControl()
        {
            InitializeComponent();

            ViewModel = new Vm();
            this.DataContext = ViewModel;
            // Communication is still null here, so Vm's setter leaves this with no effect.
            this.Detached = false;
            Loaded += ChatMessagesControl_Loaded;
            Unloaded += ChatMessagesControl_Unloaded;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            // ViewModel was created just above, so Communication is null and no collection handler
            // is attached here.
            var messagesGroups = ViewModel?.Communication?.MessagesGroups;
            if (messagesGroups != null)
            {
                messagesGroups.CollectionChanged += MessagesGroups_CollectionChanged;
            }

            // The background is built once here and rebuilt whenever the application raises a
            // "Market" change while the control is loaded.
            SetBackground("Bg1.jpg", ApplicationController.Instance.Market);
            ApplicationController.Instance.ApplicationPropertyChanged += Instance_ApplicationPropertyChanged;



        }

        /// <summary>
        /// The event passes the property name as a plain string; only "Market" changes trigger a
        /// rebuild.
        /// </summary>
        private void Instance_ApplicationPropertyChanged(object sender, string propertyname)
        {
            if (propertyname == "Market")
            {
                SetBackground("Bg1.jpg", ApplicationController.Instance.Market);
            }
        }

        /// <summary>
        /// Builds a new VisualBrush each call: the image sits in a clipping Grid with a -10 margin,
        /// so it overhangs each edge by 10 pixels and the overhang is cut off; Opacity 0.5 fades it
        /// under the content.
        /// </summary>
        private void SetBackground(string image = null, string market = null)
        {
            ApplicationController.Instance.CheckAndInvoke(() =>
            {
                VisualBrush vb = new VisualBrush { Stretch = Stretch.UniformToFill };
                Grid backgroundTile = new Grid()
                {
                    ClipToBounds = true,
                };
                Image backgroundImage = new Image
                {
                    Margin = new Thickness(-10),
                    Opacity = 0.5,

                };
                // The path comes from Images.BuildImagePath with the image name and market, so a
                // market change yields a different file.
                backgroundImage.Source = new BitmapImage(new Uri(Images.BuildImagePath(image, market)));

                backgroundTile.Children.Add(backgroundImage);

                vb.Visual = backgroundTile;

                this.Background = vb;
            });

        }



        /// <summary>
        /// Remove-then-add keeps exactly one subscription: the constructor already subscribed, and
        /// a control that is loaded, unloaded and loaded again would otherwise get duplicates.
        /// </summary>
        private void ChatMessagesControl_Loaded(object sender, RoutedEventArgs e)
        {
            ApplicationController.Instance.ApplicationPropertyChanged -= Instance_ApplicationPropertyChanged;
            ApplicationController.Instance.ApplicationPropertyChanged += Instance_ApplicationPropertyChanged;
        }

        /// <summary>
        /// Pairs with Loaded so a control out of the visual tree stops rebuilding its background.
        /// </summary>
        private void ChatMessagesControl_Unloaded(object sender, RoutedEventArgs e)
        {
            ApplicationController.Instance.ApplicationPropertyChanged -= Instance_ApplicationPropertyChanged;
        }

        /// <summary>
        /// The communication whose events this control is subscribed to.
        /// </summary>
        private Communication _shownCommunication;

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a new communication changes the subscriptions: the previous one is let go and
            // the new one is subscribed once.
            if (e.PropertyName == nameof(Vm.Communication))
            {
                if (_shownCommunication != null)
                {
                    _shownCommunication.PropertyChanged -= Communication_PropertyChanged;
                    if (_shownCommunication.MessagesGroups != null)
                        _shownCommunication.MessagesGroups.CollectionChanged -= MessagesGroups_CollectionChanged;
                }
                _shownCommunication = ViewModel.Communication;
                if (_shownCommunication != null)
                {
                    _shownCommunication.PropertyChanged += Communication_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Any property change on the communication re-attaches the collection handler; the removal
        /// first keeps repeated changes from stacking handlers.
        /// </summary>
        private void Communication_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ViewModel.Communication.MessagesGroups.CollectionChanged -= MessagesGroups_CollectionChanged;
            ViewModel.Communication.MessagesGroups.CollectionChanged += MessagesGroups_CollectionChanged;
        }

        private void MessagesGroups_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Returns the index of the first group with Unread &gt; 0, or 0 when none has unread
        /// messages. Example: unread counts 0, 0, 3, 1 give 2; all zero gives 0. MessagesGroups
        /// must not be null.
        /// </summary>
        private int FindFirstGroupWithUnreadMessages(Communication communication)
        {
            for (int i = 0; i < communication.MessagesGroups.Count; i++)
            {
                if (communication.MessagesGroups[i].Unread > 0)
                {
                    return i;
                }
            }

            return 0;
        }


        /// <summary>
        /// Assigning ViewModel.Communication triggers Vm's setter and then
        /// ViewModel_PropertyChanged, so the subscriptions are moved before a tab is chosen.
        /// </summary>
        public void SetCommunication(Communication communication, Message focusMessage = null)
        {
            ViewModel.Communication = communication;

            MessageGroup focusMessageGroup = null;

            if (focusMessage != null)
            {
                // The focus group is the first one holding a message with the same MessageId; if
                // none does it stays null.
                focusMessageGroup = communication.MessagesGroups.FirstOrDefault(mg => mg.Messages.Any(m => m.MessageId == focusMessage.MessageId));

            }
            ApplicationController.Instance.CheckAndInvoke(() =>
            {
                if (MessagesTabControl.Items.Count >= 0)
                {
                    // Default tab is the first unread group; a found focus group overrides it.
                    // Example: unread group at index 2 and the focus message in group 0 select 0.
                    var selectIndex = FindFirstGroupWithUnreadMessages(communication);

                    if (focusMessageGroup != null)
                    {
                        for (int i = 0; i < MessagesTabControl.Items.Count; i++)
                        {
                            // Matches by reference against the tab items, so the focus group
                            // counts only if the TabControl's items are the same MessageGroup
                            // objects.
                            if (MessagesTabControl.Items.GetItemAt(i) == focusMessageGroup)
                            {
                                selectIndex = i;
                                break;
                            }
                        }
                    }

                    MessagesTabControl.SelectedIndex = selectIndex;
                }
            });

        }

        /// <summary>
        /// Enter sends; the sender's DataContext must be a MessageGroup, which supplies the
        /// recipient address.
        /// </summary>
        private async void txtNewMessage_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (sender is Control control && control.DataContext is MessageGroup msggroup)
                {
                    var txtbox = sender as TextBox;
                    // The text is captured before the box is cleared, so clearing cannot lose the
                    // message being sent.
                    var text = txtbox.Text;
                    ApplicationController.Instance.CheckAndInvoke(() => { txtbox.Text = string.Empty; });

                    if (!string.IsNullOrEmpty(text))
                    {
                        // Sent on the "SMS" channel with the current office id, which is null when
                        // no office is set.
                        await ViewModel.Communication.SendMessageAsync(text, msggroup.RecipientAddress, "SMS",null, ApplicationController.Instance.Office?.Id);
                    }
                }
            }
        }

        private void txtNewMessage_KeyUp(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Hides the main window's flyout and opens a separate MessageWindow on the same
        /// Communication. Because Detached lives on the communication, setting it here also hides
        /// this control's detach arrow.
        /// </summary>
        private void BtnDetach_Click(object sender, RoutedEventArgs e)
        {
            ApplicationController.Instance.MainWindow.HideFlyout();
            var messageWindow = new MessageWindow();
            Detached = true;
            messageWindow.SetCommunication(ViewModel.Communication);
            messageWindow.Detached = true;
            // Title reads "Chat with <LastName>, <FirstName>".
            messageWindow.Title = "Chat with " + ViewModel.Communication.Person.LastName + ", " + ViewModel.Communication.Person.FirstName;

            messageWindow.Show();
        }

        /// <summary>
        /// Loads the patient for the communication's person and opens a modal ClientContextWindow
        /// centred on the main window; a failed response shows nothing.
        /// </summary>
        private async void BtnInfo_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.Communication.Person != null)
            {
                var pers = ViewModel.Communication.Person;
                var resp = await ApplicationController.Instance.GetApi<PrideNix.DesktopApp.Core.Api.AmProviderServicesApi>().GetPatientAsync(pers.Id, true);
                if (resp.Ok)
                {
                    var cw = new ClientContextWindow();
                    cw.ViewModel.ClientContext = resp.Data;
                    cw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    cw.Owner = ApplicationController.Instance.MainWindow as Window;
                    cw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    cw.ShowDialog();
                }

            }
        }

        private void MessagesScrollViewer_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            MarkMessagesAsRead();
        }

        /// <summary>
        /// Marks as read each MessageGroup whose visible ScrollViewer, found among this control's
        /// descendants, is bound to it, and resets the communication's unread count to 0 only if at
        /// least one group was marked.
        /// </summary>
        private void MarkMessagesAsRead()
        {
            var scrollViewerList = MahApps.Metro.Controls.TreeHelper.FindChildren<ScrollViewer>(this, true);
            if (scrollViewerList != null)
            {
                bool anyRead = false;

                foreach (var sv in scrollViewerList)
                {
                    if (sv.IsVisible)
                    {
                        var messageGroup = sv.DataContext as MessageGroup;
                        if (messageGroup != null)
                        {
                            messageGroup.MarkAsRead();
                            anyRead = true;
                        }
                    }
                }

                if (anyRead)
                {

                    ViewModel.Communication.UnreadCount = 0;
                }
            }
        }

        /// <summary>
        /// When the content height changes while autoScroll is on, jumps to the bottom; an offset
        /// of ExtentHeight is past the end and scrolls to the last line. The newly visible messages
        /// are then marked read.
        /// </summary>
        private void MessagesScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer scrollViewer = sender as ScrollViewer;
            if (scrollViewer == null)
                return;

            if (autoScroll && e.ExtentHeightChange != 0)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.ExtentHeight);
                MarkMessagesAsRead();
            }
        }

        /// <summary>
        /// Starts true, so new messages keep the view scrolled to the bottom.
        /// </summary>
        bool autoScroll = true;

        private void btnSendTextMessage_Click(object sender, RoutedEventArgs e)
        {
            // The patient request is passed to the compose window as an unawaited Task, so the
            // dialog opens without waiting for the call.
            var composeWindow = new ComposeMessageWindow();
            var patientTask = ApplicationController.Instance.GetApi<PrideNix.DesktopApp.Core.Api.AmProviderServicesApi>().GetPatientAsync(ViewModel.Communication.Person.Id, false);
            composeWindow.SetPatient(patientTask, null);
            composeWindow.ShowDialog();
        }

        /// <summary>
        /// Clicking an image opens its 1x1 image URL; a null URL does nothing, and the image code
        /// becomes the saved file's name.
        /// </summary>
        private async void Image_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is Image image)
            {
                var message = image.DataContext as Message;
                var url = await message.GetImageUrl1x1();
                if (url != null)
                {
                    var filename = message.GetImageCode();
                    SaveAndOpenImage(url, filename);
                }
            }
        }



        /// <summary>
        /// Saves to MyPictures\PrideNix\&lt;filename&gt;.png and opens it with the default program.
        /// A file that already exists is opened without downloading again.
        /// </summary>
        public async void SaveAndOpenImage(string url, string filename)
        {

            var savePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "PrideNix");
            if(!System.IO.Directory.Exists(savePath))
            {
                System.IO.Directory.CreateDirectory(savePath);
            }

            // Get the URI from the url
            var uri = new Uri(url);
            string filePath = Path.Combine(savePath, filename);
            // ".png" is added to whatever name is given, so a name with its own extension ends up
            // with two.
            filePath = Path.GetFullPath(filePath + ".png");
            // The trailing separator stops sibling folders from passing the prefix check. Example:
            // with baseDir "...\Pictures\PrideNix\", "...\Pictures\PrideNix2\a.png" is rejected, and
            // "..\a" resolves to "...\Pictures\a.png", which is also rejected.
            var baseDir = Path.GetFullPath(savePath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!filePath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            if (!System.IO.File.Exists(filePath))
            {
                // Save the file to the specified absolute path; a failed download leaves no file
                // behind and is told to the user.
                using (WebClient webClient = new WebClient())
                {
                    try
                    {
                        await webClient.DownloadFileTaskAsync(uri, filePath);
                    }
                    catch (WebException)
                    {
                        System.IO.File.Delete(filePath);
                        MessageBox.Show("The image could not be downloaded.", "Chat", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }
            }
            // Open the downloaded image using the default image viewer
            Process.Start(filePath);
        }

        /// <summary>
        /// Copies the message to the clipboard as "[&lt;short date&gt; &lt;short time&gt;]
        /// &lt;text&gt;", both parts in the current culture's format, and selects all text if the
        /// sender is a TextBox.
        /// </summary>
        private void Message_MouseUp(object sender, MouseButtonEventArgs e)
        {

            var message = (sender as FrameworkElement)?.DataContext as Message;
            if (message != null)
            {
                Clipboard.SetText("[" + message.Timestamp.ToShortDateString() + " " + message.Timestamp.ToShortTimeString() + "] " + message.Text);
            }
            (sender as TextBox)?.SelectAll();
            System.Console.WriteLine(message.ToString());

        }
    }
}
