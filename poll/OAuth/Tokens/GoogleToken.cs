/*
 * Json.NET fills these from the email and name fields of the Google UserInfoUrl answer.
 */
using Newtonsoft.Json;

namespace poll.OAuth.Tokens
{
    /// <summary>
    /// Google's user info.
    /// </summary>
    public class GoogleToken
    {
        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
