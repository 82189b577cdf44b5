/*
 * Beam view of a native element record: the constructor copies only the detail groups set in
 * details into Attributes, Placement and Quantities, callers edit those fields, and Store writes
 * the same groups back after the base class has stored its part. A group that was not requested
 * keeps its default value and is never sent back, so it cannot overwrite native data.
 */
using System;
using MelroBex.Handlers.Element.Definitions;

namespace MelroBex.Handlers.Element
{
    public class TBeamInfo : TElementInfo
    {
        public TBeamAttributes Attributes;
        public TBeamPlacement Placement;
        public TBeamQuantities Quantities;

        internal TBeamInfo(IntPtr intPtr, DetailsType details) : base(intPtr, details)
        {
            if (this.details.HasFlag(DetailsType.Attributes))
                NativeIterface.BeamInfo_GetAttributes(intPtr, out Attributes);
            if (this.details.HasFlag(DetailsType.Placement))
                NativeIterface.BeamInfo_GetPlacement(intPtr, out Placement);
            if (this.details.HasFlag(DetailsType.Quantities))
                NativeIterface.BeamInfo_GetQuantities(intPtr, out Quantities);
        }

        internal override void Store()
        {
            base.Store();
            if (details.HasFlag(DetailsType.Attributes))
                NativeIterface.BeamInfo_SetAttributes(intPtr, Attributes);
            if (details.HasFlag(DetailsType.Placement))
                NativeIterface.BeamInfo_SetPlacement(intPtr, Placement);
            if (details.HasFlag(DetailsType.Quantities))
                NativeIterface.BeamInfo_SetQuantities(intPtr, Quantities);
        }

        public override TElementPlacement ElementPlacement { get { return Placement.ElementPlacement; } }
    }

}
