/*
 * An observable list of chat messages that notifies bindings when its items change.
 */
using System.Collections.ObjectModel;


namespace PrideNix.DesktopApp.Plugins.Chat.Views.ViewModels
{
    public class MessageCollection : ObservableCollection<Message>
    {
    }
}
