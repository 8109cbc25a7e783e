/*
 * Entry point for the chat plugin. It supplies typed settings with a chat notification slot. It
 * also caches the account record from the chat API's "me" call, so attachment URL templates and
 * the MMS flag can be read without a request each time. The cache lives for ten minutes, a
 * semaphore lets one refresh run at a time, and a failed refresh keeps the last good record. The
 * login and logout hooks hand off to the ChatController, which checks unread counts or clears
 * local data.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PrideNix.DesktopApp.Core.Controllers;
using PrideNix.DesktopApp.Core.Extensibility;
using PrideNix.DesktopApp.Core.Plugins;
using PrideNix.DesktopApp.Core.Plugins.Notifications;
using PrideNix.DesktopApp.Core.Api;
using PrideNix.DesktopApp.Plugins.Chat.Api;
using PrideNix.DesktopApp.Plugins.Chat.Models;
using MahApps.Metro.IconPacks;


namespace PrideNix.DesktopApp.Plugins.Chat
{
    [ExportPlugin(typeof(IPlugin), "ChatPlugin")]
    public class ChatPlugin : PluginBase
    {
        #region Constructors

        /// <summary>
        /// The key "ChatNotification" registered here must match the one read back in
        /// GetChatNotificationSettings.
        /// </summary>
        public ChatPlugin() : base(new ChatPluginSettings())
        {
            Settings.AddNotificationSettings("ChatNotification", "Chat Notification", NotificationPosition.TopRight);
        }

        #endregion

        #region Override

        /// <summary>
        /// Hides the base property with a typed view; the as-cast gives null instead of throwing if
        /// the base holds some other settings type.
        /// </summary>
        new public ChatPluginSettings Settings
        {
            get
            {
                return base.Settings as ChatPluginSettings;
            }
        }

        public NotificationSettings GetChatNotificationSettings()
        {
            return Settings.GetNotificationSettings("ChatNotification");
        }

        #endregion

        #region Attachment download token (from AcctMe)
        /// <summary>
        /// Last account record fetched; it stays null until a fetch succeeds, and it is kept, even
        /// when stale, after a failed refresh.
        /// </summary>
        private AccountData _accountInfo;
        private const int AccountInfoCacheMinutes = 10;
        private static Core.Logging.Logger _logger = new Core.Logging.Logger(typeof(ChatPlugin));

        private SemaphoreSlim _getMeThreadLimiter = new SemaphoreSlim(1);
        /// <summary>
        /// Starting at MinValue makes the first age check read as stale.
        /// </summary>
        private DateTime _accountInfoLastFetch = DateTime.MinValue;

        private async Task<AccountData> GetAccountInfo(bool forceFetch = false)
        {
            // Lock-free fast path: cached data is returned when the call is not forced, the data
            // is present and it was fetched at most ten minutes ago. For example, data fetched 5
            // minutes ago is returned from the cache, while data fetched 11 minutes ago goes on to
            // a fetch.
            if (!(forceFetch ||
                (DateTime.UtcNow - _accountInfoLastFetch).TotalMinutes > AccountInfoCacheMinutes) &&
                _accountInfo != null
                )
            {
                return _accountInfo;
            }

            try
            {
                // Only one fetch runs at a time; waiters re-check the cache below so a fetch just
                // finished by another caller is reused instead of repeated, unless forced.
                await _getMeThreadLimiter.WaitAsync();

                if (forceFetch || (DateTime.UtcNow - _accountInfoLastFetch).TotalMinutes > AccountInfoCacheMinutes || _accountInfo == null)
                {
                    AmChatApi api = ApplicationController.Instance.GetApi<AmChatApi>();
                    if (api != null)
                    {
                        Core.Api.ApiResponse<AccountMeResponse> res = await api.Me();
                        if ((res != null) && res.Ok)
                        {
                            this._accountInfo = res.Data.Account;
                            _accountInfoLastFetch = DateTime.UtcNow;
                            return _accountInfo;
                        }
                    }

                    // Reached when the API is missing or the call fails. The timestamp stays old,
                    // so the next call retries, and the old record (or null) is returned below.
                    _logger.Error("Can't get account data from accounts/me");
                }

                return _accountInfo;
            }
            finally
            {
                _getMeThreadLimiter.Release();
            }
        }

        public async Task<string> GetAttachToken()
        {
            AccountData accountData = await GetAccountInfo();
            return accountData?.AttachThumbDownloadTemplateURL;
        }

        public async Task<string> GetAttachToken1x1()
        {
            AccountData accountData = await GetAccountInfo();
            return accountData?.AttachDownloadTemplateURL;
        }

        /// <summary>
        /// Reports false when account data could not be obtained.
        /// </summary>
        public async Task<bool> IsMmsAuthorized()
        {
            AccountData accountData = await GetAccountInfo();

            return accountData?.MmsAuthorized ?? false;
        }

        #endregion

        public override void AppLogin()
        {
            // Unread counts are checked only when the plugin is ready and active; message bodies
            // are read when a conversation is opened.
            if (Ready && Settings.Active)
            {
                ChatController chatController = ApplicationController.Instance.GetController<ChatController>();
                if (chatController != null)
                {
                    chatController.CheckUnreadMessages(updateComms: false, checkStartedComms: false);
                }
            }
        }

        /// <summary>
        /// Unlike AppLogin there is no Ready check, so local data is cleared whenever the plugin is
        /// active.
        /// </summary>
        public override void AppLogout()
        {
            if (Settings.Active)
            {
                ChatController chatController = ApplicationController.Instance.GetController<ChatController>();
                if (chatController != null)
                {
                    chatController.ClearLocalData();
                }
            }
        }
    }
}
