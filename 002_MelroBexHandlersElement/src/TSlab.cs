/*
 * Slab placement struct and slab info wrapper, sharing THorizontalStructureQuantities with roofs
 * and shells. The constructor copies in the flagged groups and Store writes them back after
 * base.Store; both steps test the details value held by the base class.
 */
using MelroBex.Handlers.Element.Definitions;
using System;

namespace MelroBex.Handlers.Element
{
    public struct TSlabPlacement
    {
        /// <summary>
        /// Readonly and never assigned in managed code, so it carries a pointer only after
        /// SlabInfo_GetPlacement fills the struct.
        /// </summary>
        readonly IntPtr intPtrElementPlacement;
        public TElementPlacement ElementPlacement { get { return new TElementPlacement(intPtrElementPlacement); } }
    }

    public class TSlabInfo : TElementInfo
    {
        public TSlabAttributes Attributes;
        public TSlabPlacement Placement;
        public THorizontalStructureQuantities Quantities;

        internal TSlabInfo(IntPtr intPtr, DetailsType details) : base(intPtr, details)
        {
            if (this.details.HasFlag(DetailsType.Attributes))
                NativeIterface.SlabInfo_GetAttributes(intPtr, out Attributes);
            if (this.details.HasFlag(DetailsType.Placement))
                NativeIterface.SlabInfo_GetPlacement(intPtr, out Placement);
            if (this.details.HasFlag(DetailsType.Quantities))
                NativeIterface.SlabInfo_GetQuantities(intPtr, out Quantities);
        }

        internal override void Store()
        {
            base.Store();
            if (details.HasFlag(DetailsType.Attributes))
                NativeIterface.SlabInfo_SetAttributes(intPtr, Attributes);
            if (details.HasFlag(DetailsType.Placement))
                NativeIterface.SlabInfo_SetPlacement(intPtr, Placement);
            if (details.HasFlag(DetailsType.Quantities))
                NativeIterface.SlabInfo_SetQuantities(intPtr, Quantities);
        }

        /// <summary>
        /// Each read wraps Placement's native pointer in a new TElementPlacement.
        /// </summary>
        public override TElementPlacement ElementPlacement { get { return Placement.ElementPlacement; } }
    }
}
