/*
 * Skylight placement struct and skylight info wrapper, with skylight-specific attribute and
 * quantity types. The groups selected by details are read from the native record when the wrapper
 * is built. Store writes those same groups back after base.Store, so a group that was never loaded
 * is never written.
 */
using MelroBex.Handlers.Element.Definitions;
using System;

namespace MelroBex.Handlers.Element
{
    public struct TSkylightPlacement
    {
        readonly IntPtr intPtrElementPlacement;
        public TElementPlacement ElementPlacement { get { return new TElementPlacement(intPtrElementPlacement); } }
    }

    public class TSkylightInfo : TElementInfo
    {
        public TSkylightAttributes Attributes;
        public TSkylightPlacement Placement;
        public TSkylightQuantities Quantities;

        internal TSkylightInfo(IntPtr intPtr, DetailsType details) : base(intPtr, details)
        {
            // HasFlag tests bits, so requesting Attributes | Quantities loads those two groups and
            // leaves Placement at its default.
            if (this.details.HasFlag(DetailsType.Attributes))
                NativeIterface.SkylightInfo_GetAttributes(intPtr, out Attributes);
            if (this.details.HasFlag(DetailsType.Placement))
                NativeIterface.SkylightInfo_GetPlacement(intPtr, out Placement);
            if (this.details.HasFlag(DetailsType.Quantities))
                NativeIterface.SkylightInfo_GetQuantities(intPtr, out Quantities);
        }

        internal override void Store()
        {
            base.Store();
            if (details.HasFlag(DetailsType.Attributes))
                NativeIterface.SkylightInfo_SetAttributes(intPtr, Attributes);
            if (details.HasFlag(DetailsType.Placement))
                NativeIterface.SkylightInfo_SetPlacement(intPtr, Placement);
            if (details.HasFlag(DetailsType.Quantities))
                NativeIterface.SkylightInfo_SetQuantities(intPtr, Quantities);
        }

        /// <summary>
        /// Reads through Placement, which holds a native pointer only if that group was loaded.
        /// </summary>
        public override TElementPlacement ElementPlacement { get { return Placement.ElementPlacement; } }
    }
}
