/*
 * Wall placement and quantity structs and the wall info wrapper. TWallPlacement carries the wall's
 * geometry as plain doubles and keeps its element placement behind a native pointer.
 * TWallQuantities holds measured values and a pointer to composite quantities. TWallInfo loads and
 * stores the detail groups flagged in details in the same way as the other element wrappers.
 */
using MelroBex.Handlers.Element.Definitions;
using System;
using System.Runtime.InteropServices;

namespace MelroBex.Handlers.Element
{
    public struct TWallPlacement
    {
        /// <summary>
        /// Declared first, so under C#'s default sequential layout the pointer sits at the start of
        /// the data exchanged with native code.
        /// </summary>
        readonly IntPtr intPtrElementPlacement;

        public double BegX;
        public double BegY;
        public double EndX;
        public double EndY;
        public double Height;
        public double OffsetFromOutside;
        public double Offset;
        public double BottomOffset;
        public double TopOffset;
        public double SlantAlpha;
        public double SlantBeta;
        public double Thickness;
        public double Thickness2;

        /// <summary>
        /// I1 gives Mirrored a single byte in the native layout rather than four.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool Mirrored;

        public TElementPlacement ElementPlacement { get { return new TElementPlacement(intPtrElementPlacement); } }
    };

    public struct TWallQuantities
    {
        public TGrossNet Volume;
        public double Perimeter;
        public double Area;
        public TRange Length;
        public TRange Height;
        public TRange Thickness;
        public TGrossNet InteriorSurface;
        public TGrossNet ExteriorSurface;
        public double EdgeSurface;

        public double MinOpeningsSize;

        /// <summary>
        /// Unlike the other pointers, this one is internal and writable, so code in the assembly
        /// can set it; CompositeQuantities wraps whatever it holds on each read.
        /// </summary>
        internal IntPtr intPtrCompositeQ;

        public TCompositeQuantities CompositeQuantities { get { return new TCompositeQuantities(intPtrCompositeQ); } }
    }

    public class TWallInfo : TElementInfo
    {
        public TWallAttributes Attributes;
        public TWallPlacement Placement;
        public TWallQuantities Quantities;

        internal TWallInfo(IntPtr intPtr, DetailsType details) : base(intPtr, details)
        {
            if (this.details.HasFlag(DetailsType.Attributes))
                NativeIterface.WallInfo_GetAttributes(intPtr, out Attributes);
            if (this.details.HasFlag(DetailsType.Placement))
                NativeIterface.WallInfo_GetPlacement(intPtr, out Placement);
            if (this.details.HasFlag(DetailsType.Quantities))
                NativeIterface.WallInfo_GetQuantities(intPtr, out Quantities);
        }

        internal override void Store()
        {
            base.Store();
            if (details.HasFlag(DetailsType.Attributes))
                NativeIterface.WallInfo_SetAttributes(intPtr, Attributes);
            if (details.HasFlag(DetailsType.Placement))
                NativeIterface.WallInfo_SetPlacement(intPtr, Placement);
            if (details.HasFlag(DetailsType.Quantities))
                NativeIterface.WallInfo_SetQuantities(intPtr, Quantities);
        }

        public override TElementPlacement ElementPlacement { get { return Placement.ElementPlacement; } }
    }
}
