/*
 * Plain structs that mirror the core's data layouts for placement and quantities, plus empty ones
 * for element kinds that carry no fields here. Handles to the core's sub-objects are kept as
 * IntPtr and wrapped on each read.
 */
using MelroBex.Handlers.Element.Definitions;
using System;
using System.Runtime.InteropServices;

namespace MelroBex.Handlers.Element
{
    public enum TOpeningShapeType
    {
        ost_none,
        ost_Rectangular,
    }

    public struct TOpeningPlacement
    {
        public double ObjectLocation;
        public double DirectionX;
        public double DirectionY;
        public double Lower;
        /// <summary>
        /// Marshalled as one byte so the field matches the core's layout; bool would otherwise
        /// marshal as four bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool DirectionZFollowsWall;
        public TFixPoint FixPoint;
    }

    public struct TOpeningPlacementStruct
    {
        public double ObjectLocation;
        public double DirectionX;
        public double DirectionY;
        public double Lower;
        [MarshalAs(UnmanagedType.I1)]
        public bool DirectionZFollowsWall;
        public TFixPoint FixPoint;
        /// <summary>
        /// A new struct starts at ost_none, the enum's zero value.
        /// </summary>
        public TOpeningShapeType ShapeType;
        [MarshalAs(UnmanagedType.I1)]
        public bool Vertical;
    }

    public struct TOpeningQuantities
    {
    }

    public struct THorizontalStructureQuantities
    {
        public TGrossNet TopSurface;
        public TGrossNet BottomSurface;
        public TGrossNet Volume;
        public TGrossNet EdgeSurface;
        public double Perimeter;

        internal IntPtr intPtrCompositeQ;

        /// <summary>
        /// Each read wraps the same handle in a new TCompositeQuantities, so layers added through
        /// any of them reach the same core object.
        /// </summary>
        public TCompositeQuantities CompositeQuantities { get { return new TCompositeQuantities(intPtrCompositeQ); } }
    }

    public struct TRoofAttributes
    {
    }

    public struct TBeamAttributes
    {
    }

    public struct TBeamPlacement
    {
        readonly IntPtr intPtrElementPlacement;
        public TElementPlacement ElementPlacement { get { return new TElementPlacement(intPtrElementPlacement); } }
    }

    public struct TBeamQuantities
    {
    }

    public struct TColumnSegmentAttributes
    {
    }

    public struct TColumnSegmentQuantity
    {
    }

    public struct TLampAttributes
    {
    }

    public struct TObjectQuantities
    {
    }

    public struct TSkylightAttributes
    {
    }

    public struct TSkylightQuantities
    {
    }
}
