using Newtonsoft.Json;

namespace PrideNix.DesktopApp.Plugins.Chat.Models
{
    /// <summary>
    /// One message as messages/{id} returns it: the communication info and the person's last name.
    /// </summary>
    public class CommunicationMessageModel : CommunicationInfoModel
    {
        [JsonProperty("lastName")]
        public string LastName { get; set; }
    }
}
