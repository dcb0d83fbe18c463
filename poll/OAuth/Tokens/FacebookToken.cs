/*
 * Json.NET fills these from the email and name fields of the Facebook UserInfoUrl answer.
 */
using Newtonsoft.Json;

namespace poll.OAuth.Tokens
{
    /// <summary>
    /// Facebook's user info.
    /// </summary>
    public class FacebookToken
    {
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
