/*
 * Plain double pairs and triplets with packed sequential layout, so TDimensionSet occupies 24
 * bytes and TDimensions 16, with fields in declared order.
 */
using System.Runtime.InteropServices;

namespace MelroBex.Handlers.Element.Definitions
{
    [StructLayout( LayoutKind.Sequential, Pack = 1)]
    public struct TDimensionSet
    {
        public double Nominal;
        public double Reveal;
        public double Opposite;
    }

    [StructLayout( LayoutKind.Sequential, Pack = 1)]
    public struct TDimensions
    {
        public double Height;
        public double Width;
    }
}
