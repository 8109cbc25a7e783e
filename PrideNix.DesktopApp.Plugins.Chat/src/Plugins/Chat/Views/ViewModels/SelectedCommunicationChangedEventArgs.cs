namespace PrideNix.DesktopApp.Plugins.Chat.Views.ViewModels
{
    /// <summary>
    /// Data of "SelectedCommunicationChanged" when a message is to be shown in its conversation.
    /// </summary>
    public class SelectedCommunicationChangedEventArgs
    {
        public Communication Communication { get; set; }

        public Message NewMessageAdded { get; set; }
    }
}
