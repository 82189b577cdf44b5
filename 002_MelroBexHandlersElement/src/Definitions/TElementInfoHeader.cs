/*
 * Identifying header for one element, serialized by Newtonsoft.Json under the camelCase key on
 * each field. Ids use TStringId, while floor index and layer are plain integers.
 */
using System;
using Newtonsoft.Json;

namespace MelroBex.Handlers.Element.Definitions
{
    public struct TElementInfoHeader
    {
        [JsonProperty(PropertyName = "id")]
        public TStringId Id;

        [JsonProperty(PropertyName = "type")]
        public TElementType Type;

        [JsonProperty(PropertyName = "groupId")]
        public TStringId GroupId;

        [JsonProperty(PropertyName = "hotlinkId")]
        public TStringId HotlinkId;

        [JsonProperty(PropertyName = "floorIndex")]
        public int FloorIndex;

        [JsonProperty(PropertyName = "layerId")]
        public int LayerId;

        /// <summary>
        /// In a default header this reads New, because New is 0 and Undefined is -1; Type likewise
        /// defaults to Unknown.
        /// </summary>
        [JsonProperty(PropertyName = "renovationStatus")]
        public TRenovationStatus RenovationStatus;

        [JsonProperty(PropertyName = "renovationFilterId")]
        public TStringId RenovationFilterId;

        [JsonProperty(PropertyName = "teamInfo")]
        public TTeamInfo TeamInfo;
    }
}
