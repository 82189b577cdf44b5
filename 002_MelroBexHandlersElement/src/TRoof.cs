/*
 * Roof placement struct and roof info wrapper; roofs share THorizontalStructureQuantities with
 * slabs and shells. Construction pulls the detail groups named in details from the native record,
 * and Store first lets the base class store its data, then pushes the same groups back.
 */
using MelroBex.Handlers.Element.Definitions;
using System;

namespace MelroBex.Handlers.Element
{
    public struct TRoofPlacement
    {
        /// <summary>
        /// Set only when native code fills the struct; ElementPlacement wraps it in a fresh
        /// TElementPlacement on each read.
        /// </summary>
        readonly IntPtr intPtrElementPlacement;
        public TElementPlacement ElementPlacement { get { return new TElementPlacement(intPtrElementPlacement); } }
    }

    public class TRoofInfo : TElementInfo
    {
        public TRoofAttributes Attributes;
        public TRoofPlacement Placement;
        public THorizontalStructureQuantities Quantities;

        internal TRoofInfo(IntPtr intPtr, DetailsType details) : base(intPtr, details)
        {
            if (this.details.HasFlag(DetailsType.Attributes))
                NativeIterface.RoofInfo_GetAttributes(intPtr, out Attributes);
            if (this.details.HasFlag(DetailsType.Placement))
                NativeIterface.RoofInfo_GetPlacement(intPtr, out Placement);
            if (this.details.HasFlag(DetailsType.Quantities))
                NativeIterface.RoofInfo_GetQuantities(intPtr, out Quantities);
        }

        internal override void Store()
        {
            // Base data is stored before the roof groups, in the same order as the other element
            // wrappers.
            base.Store();
            if (details.HasFlag(DetailsType.Attributes))
                NativeIterface.RoofInfo_SetAttributes(intPtr, Attributes);
            if (details.HasFlag(DetailsType.Placement))
                NativeIterface.RoofInfo_SetPlacement(intPtr, Placement);
            if (details.HasFlag(DetailsType.Quantities))
                NativeIterface.RoofInfo_SetQuantities(intPtr, Quantities);
        }

        public override TElementPlacement ElementPlacement { get { return Placement.ElementPlacement; } }
    }
}
