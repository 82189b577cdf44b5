/*
 * Library parameter kinds as bit flags; each array kind is a base kind ORed with Array.
 */
namespace MelroBex.Handlers.Element.Definitions
{
    struct TLibraryArrayParameterInfo
    {
        public int Dimension1;

        public int Dimension2;

        public int StorageOffset;
    }
    public enum TLibraryParameterType
    {
        Numeric = 0x01,
        String = 0x02,
        Bool = 0x04,
        /// <summary>
        /// Array sits in its own bit above the base kinds, so NumericArray is 0x101, and masking it
        /// with 0xFF gives back Numeric.
        /// </summary>
        Array = 0x100,

        NumericArray = Numeric | Array,
        StringArray = String | Array,
        BoolArray = Bool | Array
    }
}
