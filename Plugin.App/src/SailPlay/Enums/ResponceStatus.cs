using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Clients.SailPlay.Enums
{
    /// <summary>
    /// Ok and Failed are the loyalty service's "status" values; Error means the request itself
    /// failed and the service gave no answer.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ResponceStatus
    {
        [EnumMember(Value = "ok")]
        Ok,

        [EnumMember(Value = "error")]
        Failed,

        Error
    }
}
