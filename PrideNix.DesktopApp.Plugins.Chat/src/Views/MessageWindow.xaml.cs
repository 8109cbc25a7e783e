/*
 * Hosts a MessagesControl that shows a single conversation, passed in through SetCommunication.
 * Detached has no field of its own and reads and writes the control's flag. When the window starts
 * closing, the flag is reset to false.
 */
using PrideNix.DesktopApp.Plugins.Chat.Views.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PrideNix.DesktopApp.Views
{
    /// <summary>
    /// Interaction logic for MessageWindow.xaml
    /// </summary>
    public partial class MessageWindow : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// No backing field: the state lives in MessagesControl.
        /// </summary>
        public bool Detached { get => MessagesControl.Detached; set => MessagesControl.Detached = value; }

        public MessageWindow()
        {
            InitializeComponent();
            Closed += MessageWindow_Closed;
            Closing += MessageWindow_Closing;
        }

        /// <summary>
        /// Closing runs before Closed, so the control sees Detached set to false while it is still
        /// alive.
        /// </summary>
        private void MessageWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Detached = false;
        }

        private void MessageWindow_Closed(object sender, EventArgs e)
        {
           

        }

        public void SetCommunication(Communication communication)
        {
            MessagesControl.SetCommunication(communication);

        }
    }
}
