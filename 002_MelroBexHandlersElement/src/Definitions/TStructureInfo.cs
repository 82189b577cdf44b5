/*
 * Pairs a TStructureType with a TStringId under structureType and structureId; the shell, slab and
 * wall attribute structs each embed one.
 */
using Newtonsoft.Json;

namespace MelroBex.Handlers.Element.Definitions
{
    public struct TStructureInfo
    {
        [JsonProperty(PropertyName = "structureType")]
        public TStructureType StructureType;

        [JsonProperty(PropertyName = "structureId")]
        public TStringId StructureId;
    }
}
