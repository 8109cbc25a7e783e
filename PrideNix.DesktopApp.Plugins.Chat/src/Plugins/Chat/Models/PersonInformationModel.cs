using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PrideNix.DesktopApp.Core.Models;

namespace PrideNix.DesktopApp.Plugins.Chat.Models
{
    /// <summary>
    /// A person as person/{id} returns it, with the phones that can be written to and, when asked
    /// for, the messages exchanged.
    /// </summary>
    public class PersonInformationModel
    {
        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("listOfRecipients")]
        public List<PhoneInfoDto> ListOfRecipients { get; set; }

        [JsonProperty("communicationsExchanged")]
        public List<CommunicationInfoModel> CommunicationsExchanged { get; set; }

        /// <summary>
        /// The first recipient that can take texts, or null when none can.
        /// </summary>
        public string GetPhoneNumber()
        {
            return ListOfRecipients?.FirstOrDefault(r => r.CanSendText)?.RecipientAddressRaw;
        }
    }
}
