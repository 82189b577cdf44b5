/*
 * Owner and lock ids; the JsonProperty Order values put teamOwner before teamLock in serialized
 * output.
 */
using Newtonsoft.Json;

namespace MelroBex.Handlers.Element.Definitions
{
    public struct TTeamInfo
    {
        [JsonProperty("teamOwner", Order = 0)]
        public TStringId TeamOwner;

        [JsonProperty("teamLock", Order = 2)]
        public TStringId TeamLock;
    }
}
