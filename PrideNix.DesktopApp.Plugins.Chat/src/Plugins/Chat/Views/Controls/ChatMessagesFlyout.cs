/*
 * Puts one ChatMessagesControl, created with the flyout, into its content and hands every
 * SetCommunication call to it, optionally with a message to focus. FlyoutTitle raises
 * PropertyChanged so a bound header follows changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using PrideNix.DesktopApp.Core.Views;
using PrideNix.DesktopApp.Plugins.Chat.Views.ViewModels;
using PrideNix.DesktopApp.Views.Controls;

namespace PrideNix.DesktopApp.Plugins.Chat.Views.Controls
{
    /// <summary>
    /// The main window's flyout showing the selected conversation.
    /// </summary>
    [ApplicationView(UILocation = "MainWindowFlyout")]
    public class ChatMessagesFlyout : ContentControl, IFlyout
    {
        private string _flyoutTitle;
        /// <summary>
        /// The same control instance serves every conversation for the flyout's lifetime.
        /// </summary>
        private readonly ChatMessagesControl _messagesControl = new ChatMessagesControl();

        public ChatMessagesFlyout()
        {
            Content = _messagesControl;
        }

        public string ViewId => "ChatMessagesFlyout";

        public FlyoutTheme Theme => FlyoutTheme.Adapt;

        public string FlyoutTitle
        {
            get { return _flyoutTitle; }
            // Notifies even when the value is unchanged; CallerMemberName supplies "FlyoutTitle".
            set { _flyoutTitle = value; OnPropertyChanged(); }
        }

        public void SetCommunication(Communication communication, Message focusMessage = null)
        {
            _messagesControl.SetCommunication(communication, focusMessage);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
