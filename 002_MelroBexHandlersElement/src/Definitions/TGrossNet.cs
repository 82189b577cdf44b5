/*
 * Three packed value structs: a net and gross pair, a per-layer volume, surface and TStringId, and
 * a min and max range. Pack = 1 keeps fields in declared order without padding.
 */
using System.Runtime.InteropServices;


namespace MelroBex.Handlers.Element.Definitions
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TGrossNet
    {
        public double Net;

        public double Gross;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TLayerQuantity
    {
        public double Volume;

        public double Surface;

        public TStringId BuildingMaterialId;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TRange
    {
        public double Min;

        public double Max;
    }
}
