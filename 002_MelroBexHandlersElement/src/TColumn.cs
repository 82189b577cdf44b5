/*
 * Column structs and the column info wrapper. TColumnAttributes and TColumnQuantities hold a
 * native segment-list pointer that is readonly and has no constructor, so only a struct filled by
 * the native Get call carries it, and AddSegment forwards each segment to native code through it.
 * TColumnInfo loads and stores the flagged detail groups in the same way as the other element
 * wrappers.
 */
using MelroBex.Handlers.Element.Definitions;
using System;

namespace MelroBex.Handlers.Element
{
    public struct TColumnAttributes
    {
        /// <summary>
        /// With no layout attribute, C# lays this struct out sequentially, so these private fields
        /// still take their slots in the data exchanged with native code even though managed code
        /// cannot reach them.
        /// </summary>
        TStringId iCorePenId;
        TStringId iVeneerLinePenId;

        readonly IntPtr intPtrSegments;
        public void AddSegment(TColumnSegmentAttributes segment)
        {
            NativeIterface.ColumnInfo_AddAttributeSegment(intPtrSegments, segment);
        }
    }

    public struct TColumnPlacement
    {
        readonly IntPtr intPtrElementP;
        /// <summary>
        /// Each read builds a new TElementPlacement over the same native pointer.
        /// </summary>
        public TElementPlacement ElementPlacement { get { return new TElementPlacement(intPtrElementP); } }
    }

    public struct TColumnQuantities
    {
        public TColumnSegmentQuantity Total;
        public double Perimeter;

        readonly IntPtr intPtrSegments;
        /// <summary>
        /// Call this only on a Quantities value filled by the constructor, since a default struct
        /// holds a zero pointer.
        /// </summary>
        public void AddSegment(TColumnSegmentQuantity segmentQuantity)
        {
            NativeIterface.ColumnInfo_AddQuantitySegment(intPtrSegments, segmentQuantity);
        }
    }

    public class TColumnInfo : TElementInfo
    {
        public TColumnAttributes Attributes;
        public TColumnPlacement Placement;
        public TColumnQuantities Quantities;

        internal TColumnInfo(IntPtr intPtr, DetailsType details) : base(intPtr, details)
        {
            if (this.details.HasFlag(DetailsType.Attributes))
                NativeIterface.ColumnInfo_GetAttributes(intPtr, out Attributes);
            if (this.details.HasFlag(DetailsType.Placement))
                NativeIterface.ColumnInfo_GetPlacement(intPtr, out Placement);
            if (this.details.HasFlag(DetailsType.Quantities))
                NativeIterface.ColumnInfo_GetQuantities(intPtr, out Quantities);
        }

        internal override void Store()
        {
            base.Store();
            if (details.HasFlag(DetailsType.Attributes))
                NativeIterface.ColumnInfo_SetAttributes(intPtr, Attributes);
            if (details.HasFlag(DetailsType.Placement))
                NativeIterface.ColumnInfo_SetPlacement(intPtr, Placement);
            if (details.HasFlag(DetailsType.Quantities))
                NativeIterface.ColumnInfo_SetQuantities(intPtr, Quantities);
        }

        public override TElementPlacement ElementPlacement { get { return Placement.ElementPlacement; } }
    }
}
