using Newtonsoft.Json;

namespace PrideNix.DesktopApp.Plugins.Chat.Models
{
    /// <summary>
    /// Answer of accounts/me: the account of the signed in user.
    /// </summary>
    public class AccountMeResponse
    {
        [JsonProperty("account")]
        public AccountData Account { get; set; }
    }

    /// <summary>
    /// The download templates carry an @DocumentID placeholder for the attachment code.
    /// </summary>
    public class AccountData
    {
        [JsonProperty("attachThumbDownloadTemplateURL")]
        public string AttachThumbDownloadTemplateURL { get; set; }

        [JsonProperty("attachDownloadTemplateURL")]
        public string AttachDownloadTemplateURL { get; set; }

        [JsonProperty("mmsAuthorized")]
        public bool MmsAuthorized { get; set; }
    }
}
