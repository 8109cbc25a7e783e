/*
 * Contract for an API with a live socket connection. It covers connecting and disconnecting,
 * starting and closing chat sessions per person and address, reading notification history limited
 * by count, date or id, marking all notifications shown, and reporting notification actions.
 */
using PrideNix.DesktopApp.Core.Logging;
using System;

namespace PrideNix.DesktopApp.Core.Api
{
    public interface IAmRealtimeApi
    {
        bool RealTimeApiConnected { get; set; }
        System.Threading.Tasks.Task CloseChatSessionForRecipient(string personId, string address);
        System.Threading.Tasks.Task<ApiResponse<System.Collections.Generic.List<PrideNix.DesktopApp.Core.Models.NotificationHistoryEntry>>> GetNotificationHistory(int top, DateTime? fromDate, int? fromId, bool detailed = false);
        System.Threading.Tasks.Task InitSocketConnection();
        System.Threading.Tasks.Task MarkAllAsShown();
        System.Threading.Tasks.Task SendNotificationAction(int notificationId, PrideNix.DesktopApp.Core.Models.NotificationAction action);
        System.Threading.Tasks.Task<bool> StartChatSession(string personId, string address);
        System.Threading.Tasks.Task Disconnect();
    }
}
