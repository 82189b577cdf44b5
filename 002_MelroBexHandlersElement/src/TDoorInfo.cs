/*
 * Door view of a native element record, built from the opening attribute, placement and quantity
 * structs. When it is constructed it copies in the detail groups selected by details, and Store
 * writes the same groups back after the base data.
 */
using MelroBex.Handlers.Element.Definitions;
using System;

namespace MelroBex.Handlers.Element
{
    public class TDoorInfo : TElementInfo
    {
        public TOpeningAttributes Attributes;
        public TOpeningPlacement Placement;
        public TOpeningQuantities Quantities;

        internal TDoorInfo(IntPtr intPtr, DetailsType details) : base(intPtr, details)
        {
            if (this.details.HasFlag(DetailsType.Attributes))
                NativeIterface.DoorInfo_GetAttributes(intPtr, out Attributes);
            if (this.details.HasFlag(DetailsType.Placement))
                NativeIterface.DoorInfo_GetPlacement(intPtr, out Placement);
            if (this.details.HasFlag(DetailsType.Quantities))
                NativeIterface.DoorInfo_GetQuantities(intPtr, out Quantities);
        }

        internal override void Store()
        {
            base.Store();
            if (details.HasFlag(DetailsType.Attributes))
                NativeIterface.DoorInfo_SetAttributes(intPtr, Attributes);
            if (details.HasFlag(DetailsType.Placement))
                NativeIterface.DoorInfo_SetPlacement(intPtr, Placement);
            if (details.HasFlag(DetailsType.Quantities))
                NativeIterface.DoorInfo_SetQuantities(intPtr, Quantities);
        }

        /// <summary>
        /// Doors expose no element placement here: this always returns null, so callers must check
        /// the result before using it.
        /// </summary>
        public override TElementPlacement ElementPlacement { get { return null; } }
    }
}
