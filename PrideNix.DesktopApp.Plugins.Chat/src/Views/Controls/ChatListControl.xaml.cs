/*
 * Shows the list of conversations held in ChatController's shared Communications collection.
 * Clicking a tile marks that conversation as selected here and broadcasts it as the active one. A
 * tile's close button removes the conversation from the shared collection, and the list updates
 * because Vm holds that same collection instance. Vm attaches to the collection the first time it
 * is read, and raises ShowNoMessagesText whenever the count changes.
 */
using PrideNix.DesktopApp.Plugins.Chat.Views.ViewModels;
using MahApps.Metro.Controls;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PrideNix.DesktopApp.Views.Controls
{
    /// <summary>
    /// Interaction logic for ChatListControl.xaml
    /// </summary>
    public partial class ChatListControl : System.Windows.Controls.UserControl
    {
        public ChatListControl()
        {
            InitializeComponent();
            ViewModel = new Vm();
            this.DataContext = ViewModel;

        }

        /// <summary>
        /// DataContext is set only in the constructor, so replacing ViewModel later does not rebind
        /// the view.
        /// </summary>
        public Vm ViewModel { get; set; }

        /// <summary>
        /// Sets the local selection and also broadcasts "SelectedCommunicationChanged" so other
        /// views follow the same conversation.
        /// </summary>
        private void Tile_Click(object sender, RoutedEventArgs e)
        {
            // The sender is cast to a Tile, and the visual tree is walked up to its ListBoxItem,
            // whose Content is the conversation. If no container is found, nothing is selected.
            var container = MahApps.Metro.Controls.TreeHelper.TryFindParent<ListBoxItem>((MahApps.Metro.Controls.Tile)sender);

            if (container != null)
            {


                ViewModel.SelectedCommunication = container.Content as Plugins.Chat.Views.ViewModels.Communication;
                Core.Controllers.ApplicationController.Instance.FireApplicationEvent(this, new Core.Controllers.ApplicationEventArgs<Plugins.Chat.Views.ViewModels.Communication>("SelectedCommunicationChanged")
                {
                    Data = container.Content as Plugins.Chat.Views.ViewModels.Communication
                });
            }
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's enclosing tile carries the conversation as its DataContext.
            var tile = MahApps.Metro.Controls.TreeHelper.TryFindParent<MahApps.Metro.Controls.Tile>((System.Windows.Controls.Button)sender);
            var comm = tile.DataContext as Plugins.Chat.Views.ViewModels.Communication;
            // The button sits in the tile, so its click would also open the conversation.
            e.Handled = true;

            if (comm != null)
            {
                Core.Controllers.ApplicationController.Instance.CheckAndInvoke(() =>
                {
                    Core.Controllers.ApplicationController.Instance.GetController<Core.Controllers.ChatController>().Communications.Remove(comm);
                });
            }
        }

        public class Vm : INotifyPropertyChanged
        {
            /// <summary>
            /// The count last seen, so ShowNoMessagesText is raised only when the count really
            /// changes.
            /// </summary>
            int _lastCount = 0;
            public event PropertyChangedEventHandler PropertyChanged;
            private ObservableCollection<Plugins.Chat.Views.ViewModels.Communication> _communications;
            private Plugins.Chat.Views.ViewModels.Communication _selectedCommunication;

            public Vm()
            {

            }
            /// <summary>
            /// The collection is resolved lazily: the first read subscribes to the controller's
            /// collection and keeps the same instance. If the controller returns null, the next
            /// read tries again.
            /// </summary>
            public ObservableCollection<Plugins.Chat.Views.ViewModels.Communication> Communications
            {
                get
                {
                    if (_communications == null)
                    {
                        var comms = Core.Controllers.ApplicationController.Instance.GetController<Core.Controllers.ChatController>().Communications;
                        if (comms != null)
                        {
                            comms.CollectionChanged += Comms_CollectionChanged;
                            _lastCount = comms.Count;
                            _communications = comms;
                        }

                    }

                    return _communications;
                }

            }

            /// <summary>
            /// Only fires after the getter has subscribed, so _communications is set here.
            /// </summary>
            private void Comms_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                // For example, going from 0 to 1 conversations raises ShowNoMessagesText and the
                // empty text collapses. A replace leaves the count at 1 and raises nothing.
                if (_lastCount != _communications.Count)
                {
                    _lastCount = _communications.Count;
                    OnPropertyChanged(nameof(ShowNoMessagesText));
                }
            }

            public Plugins.Chat.Views.ViewModels.Communication SelectedCommunication
            {
                get => _selectedCommunication;
                set
                {
                    _selectedCommunication = value;
                    OnPropertyChanged(nameof(SelectedCommunication));
                }
            }

            /// <summary>
            /// Visible when the collection is missing or empty, otherwise collapsed.
            /// </summary>
            public System.Windows.Visibility ShowNoMessagesText
            {
                get
                {
                    if (Communications != null && Communications.Count > 0)
                        return Visibility.Collapsed;
                    else
                        return Visibility.Visible;
                }
            }


            protected void OnPropertyChanged(string property)
            {
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Mouse-button overload with the same behaviour as the routed click handler: it selects
        /// the conversation and broadcasts it.
        /// </summary>
        private void Tile_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var container = MahApps.Metro.Controls.TreeHelper.TryFindParent<ListBoxItem>((MahApps.Metro.Controls.Tile)sender);
            if (container != null)
            {

               
                ViewModel.SelectedCommunication = container.Content as Plugins.Chat.Views.ViewModels.Communication;
                Core.Controllers.ApplicationController.Instance.FireApplicationEvent(this, new Core.Controllers.ApplicationEventArgs<Plugins.Chat.Views.ViewModels.Communication>("SelectedCommunicationChanged")
                {
                    Data = container.Content as Plugins.Chat.Views.ViewModels.Communication
                });
            }
        }
    }
}
