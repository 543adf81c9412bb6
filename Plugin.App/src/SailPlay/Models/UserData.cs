using Clients.SailPlay.Enums;
using Newtonsoft.Json;

namespace Clients.SailPlay.Models
{
    /// <summary>
    /// A guest from /api/v2/users/info/; on Failed or Error only Status and Message are set.
    /// </summary>
    public class UserData
    {
        [JsonProperty("status")]
        public ResponceStatus Status { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("origin_user_id")]
        public string OriginUserId { get; set; }

        [JsonProperty("first_name")]
        public string FirstName { get; set; }
    }
}
