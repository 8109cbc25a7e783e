namespace PrideNix.DesktopApp.Plugins.Chat.Views.ViewModels
{
    /// <summary>
    /// Which side of the conversation a message is shown on.
    /// </summary>
    public enum MessageSide
    {
        You,
        Me,
    }
}
