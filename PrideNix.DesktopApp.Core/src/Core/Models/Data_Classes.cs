/*
 * Defines the JSON shapes nested in ConnectionData (Token, Account, User, Office) plus a few
 * standalone response types. The nested types bind each property to a camelCase key through
 * JsonProperty. ChallengesResponse, ChallengesEMails and OtacConnectionsResponse carry no
 * attributes, so Newtonsoft matches their keys by property name.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace PrideNix.DesktopApp.Core.Models
{
    public class Token
    {
        [JsonProperty("accessToken")] public string AccessToken { get; set; }

        /// <summary>
        /// Typed as object, so its runtime type follows the JSON value (for example null, a string
        /// or a JObject), and callers must check it before casting.
        /// </summary>
        [JsonProperty("refreshToken")] public object RefreshToken { get; set; }

        [JsonProperty("expiresIn")] public int ExpiresIn { get; set; }

        [JsonProperty("signalRToken")] public string SignalRToken { get; set; }

        [JsonProperty("signalRCoreToken")] public string SignalRCoreToken { get; set; }
    }

    public class Account
    {
        [JsonProperty("adminPageUrl")] public string AdminPageUrl { get; set; }

        [JsonProperty("accountNumber")] public int AccountNumber { get; set; }

        [JsonProperty("name")] public string Name { get; set; }

        [JsonProperty("address")] public string Address { get; set; }

        [JsonProperty("addressLine2")] public string AddressLine2 { get; set; }

        [JsonProperty("city")] public string City { get; set; }

        [JsonProperty("state")] public string State { get; set; }

        [JsonProperty("zipCode")] public string ZipCode { get; set; }

        [JsonProperty("phone")] public string Phone { get; set; }

        [JsonProperty("webSite")] public string WebSite { get; set; }

        [JsonProperty("market")] public string Market { get; set; }

        [JsonProperty("countryCode")] public string CountryCode { get; set; }

        [JsonProperty("isVet")] public bool IsVet { get; set; }

        [JsonProperty("software")] public string Software { get; set; }
    }

    public class User
    {
        [JsonProperty("id")] public string Id { get; set; }

        [JsonProperty("username")] public string Username { get; set; }

        [JsonProperty("name")] public string Name { get; set; }

        [JsonProperty("profile")] public string Profile { get; set; }

        [JsonProperty("email")] public string Email { get; set; }

        [JsonProperty("phone")] public string Phone { get; set; }

        [JsonProperty("jiveAuthenticationUrl")]
        public string JiveAuthenticationUrl { get; set; }
    }

    public class Office
    {
        [JsonProperty("id")] public string Id { get; set; }

        [JsonProperty("name")] public string Name { get; set; }
    }

    /// <summary>
    /// Pairs a title with a list of options, each keeping a Value apart from its DisplayValue text.
    /// </summary>
    public class ChallengesResponse
    {
        public string Title { get; set; }
        public List<ChallengesEMails> Options { get; set; }
    }

    public class ChallengesEMails
    {
        public string Value { get; set; }
        public string DisplayValue { get; set; }
    }

    /// <summary>
    /// Has no attributes, so keys such as "apiBaseUrl" bind by name; Newtonsoft's name matching
    /// ignores case when deserializing.
    /// </summary>
    public class OtacConnectionsResponse
    {
        public string ApiBaseUrl { get; set; }

        public string BaseUrl { get; set; }
        
        public string Uid { get; set; }
    }
}
