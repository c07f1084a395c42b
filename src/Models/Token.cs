using Newtonsoft.Json;

namespace BelnoLin.Models
{
    /// <summary>
    /// Answer of the token endpoint. expires is kept as the text the server sends.
    /// </summary>
    class Token
    {
        public string access_token { get; set; }
        [JsonProperty(".expires")]
        public string expires { get; set; }
    }
}
