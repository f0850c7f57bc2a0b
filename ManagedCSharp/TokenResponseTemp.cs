/*
 * Holds the access_token value read from a JSON token response.
 */
using Newtonsoft.Json;

namespace ManagedCSharp
{
    public class TokenResponseTemp
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }
    }
}
