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
        public TOpeningShapeType ShapeType;
        [MarshalAs(UnmanagedType.I1)]
        public bool Vertical;
    }

    public struct TOpeningQuantities
    {
        public double Surface;
        public double Volume;
    }

    public struct THorizontalStructureQuantities
    {
        public TGrossNet TopSurface;
        public TGrossNet BottomSurface;
        public TGrossNet Volume;
        public TGrossNet EdgeSurface;
        public double Perimeter;

        internal IntPtr intPtrCompositeQ;

        public TCompositeQuantities CompositeQuantities { get { return new TCompositeQuantities(intPtrCompositeQ); } }
    }

    public struct TRoofAttributes
    {
        public TStringId ContourPenId;
        public TStringId ContourLineId;
        public TStructureInfo Structure;
    }

    public struct TBeamAttributes
    {
        public TStringId PenId;
        public TStructureInfo Structure;
        public TExtrusionType ExtrusionType;
        public TDimensions Dimensions;
    }

    public struct TBeamPlacement
    {
        public double BegX;
        public double BegY;
        public double EndX;
        public double EndY;
        public double Offset;

        readonly IntPtr intPtrElementPlacement;
        public TElementPlacement ElementPlacement { get { return new TElementPlacement(intPtrElementPlacement); } }
    }

    public struct TBeamQuantities
    {
        public TGrossNet Volume;
        public double Length;
        public double Surface;
    }

    public struct TColumnSegmentAttributes
    {
        public TStructureInfo Structure;
        public TExtrusionType ExtrusionType;
        public TDimensions Dimensions;
    }

    public struct TColumnSegmentQuantity
    {
        public TGrossNet Volume;
        public double Surface;
        public double Height;
    }

    public struct TLampAttributes
    {
        public TStringId MaterialId;
        public TStringId Pen;
        public TLongStringId ObjectId;
        public TLongStringId ObjectTypeId;

        readonly IntPtr intPtrParameters;
        public TObjectParameters ObjectParameters { get { return new TObjectParameters(intPtrParameters); } }
    }

    public struct TObjectQuantities
    {
        public double Surface;
        public double Volume;
    }

    public struct TSkylightAttributes
    {
        public TStringId PenId;
        public TStringId MaterialId;
        public double Width;
        public double Height;
        public TLongStringId ObjectId;
        public TLongStringId ObjectTypeId;
        public TStringId ParentId;

        readonly IntPtr intPtrParameters;
        public TObjectParameters ObjectParameters { get { return new TObjectParameters(intPtrParameters); } }
    }

    public struct TSkylightQuantities
    {
        public double Surface;
        public double Volume;
    }
}
