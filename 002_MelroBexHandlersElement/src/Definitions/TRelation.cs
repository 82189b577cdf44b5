/*
 * Pairs a TRelationType with a sibling's TStringId, serialized under the keys type and siblingId.
 */
using Newtonsoft.Json;

namespace MelroBex.Handlers.Element.Definitions
{
    public struct TRelation
    {
        [JsonProperty(PropertyName = "type")]
        public TRelationType Type;

        [JsonProperty(PropertyName = "siblingId")]
        public TStringId SiblingId;
    }
}
