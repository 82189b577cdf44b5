/*
 * Lamp placement struct and lamp info wrapper; lamp quantities reuse TObjectQuantities. The
 * wrapper reads the flagged attribute, placement and quantity groups from the native record when
 * it is constructed, and Store writes the same groups back after base.Store.
 */
using MelroBex.Handlers.Element.Definitions;
using System;

namespace MelroBex.Handlers.Element
{
    public struct TLampPlacement
    {
        /// <summary>
        /// Readonly with no constructor, so only a struct filled by native code carries a pointer
        /// here; a default struct holds zero.
        /// </summary>
        readonly IntPtr intPtrElementPlacement;
        public TElementPlacement ElementPlacement { get { return new TElementPlacement(intPtrElementPlacement); } }
    }

    public class TLampInfo : TElementInfo
    {
        public TLampAttributes Attributes;
        public TLampPlacement Placement;
        public TObjectQuantities Quantities;

        internal TLampInfo(IntPtr intPtr, DetailsType details) : base(intPtr, details)
        {
            if (this.details.HasFlag(DetailsType.Attributes))
                NativeIterface.LampInfo_GetAttributes(intPtr, out Attributes);
            if (this.details.HasFlag(DetailsType.Placement))
                NativeIterface.LampInfo_GetPlacement(intPtr, out Placement);
            if (this.details.HasFlag(DetailsType.Quantities))
                NativeIterface.LampInfo_GetQuantities(intPtr, out Quantities);
        }

        internal override void Store()
        {
            base.Store();
            if (details.HasFlag(DetailsType.Attributes))
                NativeIterface.LampInfo_SetAttributes(intPtr, Attributes);
            if (details.HasFlag(DetailsType.Placement))
                NativeIterface.LampInfo_SetPlacement(intPtr, Placement);
            if (details.HasFlag(DetailsType.Quantities))
                NativeIterface.LampInfo_SetQuantities(intPtr, Quantities);
        }

        /// <summary>
        /// Reads through Placement, so it reflects whatever the native fill stored there.
        /// </summary>
        public override TElementPlacement ElementPlacement { get { return Placement.ElementPlacement; } }
    }
}
