/*
 * Attribute sets for shells, slabs and walls, each a struct of TStringId fields plus a shared
 * TStructureInfo, serialized by Newtonsoft.Json under the camelCase keys given. Shells add a
 * TShellType and walls a TWallType, both written by StringEnumConverter as member names. Walls
 * also carry two TBool3 fields, hasDoor and hasWindow.
 */
using Newtonsoft.Json;
using MelroBex.Handlers.Element.Definitions;

namespace MelroBex.Handlers.Element
{
    public struct TShellAttributes
    {
        [JsonProperty("penId")]
        public TStringId PenId;

        [JsonProperty("lineId")]
        public TStringId LineId;

        [JsonProperty("contourPenId")]
        public TStringId ContourPenId;

        [JsonProperty("contourLineId")]
        public TStringId ContourLineId;

        [JsonProperty("structureInfo")]
        public TStructureInfo Structure;

        [JsonProperty("shellType")]
        public TShellType ShellType;
    }

    /// <summary>
    /// The converter is attached to the enum type itself, so a TShellType value is written as
    /// Extruded, Revolved or Ruled wherever it is serialized.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum TShellType
    {
        Extruded,
        Revolved,
        Ruled,
    }

    public struct TSlabAttributes
    {
        [JsonProperty("contourPenId")]
        public TStringId ContourPenId;

        [JsonProperty("contourLineId")]
        public TStringId ContourLineId;

        [JsonProperty("contourSectionPenId")]
        public TStringId ContourSectionPenId;

        [JsonProperty("floorFillPenId")]
        public TStringId FloorFillPenId;

        [JsonProperty("floorFillBgPenId")]
        public TStringId FloorFillBgPenId;

        [JsonProperty("floorFillId")]
        public TStringId FloorFillId;

        [JsonProperty("structureInfo")]
        public TStructureInfo Structure;
    }

    public struct TWallAttributes
    {
        [JsonProperty("contourPenId")]
        public TStringId ContourPenId;

        [JsonProperty("contourLineId")]
        public TStringId ContourLineId;

        [JsonProperty("contourPen3d")]
        public TStringId ContourPen3d;

        [JsonProperty("belowViewLinieId")]
        public TStringId BelowViewLinieId;

        [JsonProperty("structureInfo")]
        public TStructureInfo Structure;

        /// <summary>
        /// TWallType declares no converter of its own, so only this field is sure to be written as
        /// Normal, Poly or Trapezoid.
        /// </summary>
        [JsonProperty("wallType")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public TWallType WallType;

        [JsonProperty("hasDoor")]
        public TBool3 HasDoor;

        [JsonProperty("hasWindow")]
        public TBool3 HasWindow;
    }

    public enum TWallType
    {
        Normal,
        Poly,
        Trapezoid
    }
}
