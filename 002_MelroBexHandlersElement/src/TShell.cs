/*
 * Shell placement struct and shell info wrapper. The wrapper fills Attributes, Placement and
 * Quantities from the native record only for the groups flagged in details and leaves the rest at
 * their default values. Store sends back exactly those groups once the base element data has been
 * stored.
 */
using MelroBex.Handlers.Element.Definitions;
using System;

namespace MelroBex.Handlers.Element
{
    public struct TShellPlacement
    {
        /// <summary>
        /// No constructor sets this readonly pointer, so it holds a value only in a struct filled
        /// by ShellInfo_GetPlacement.
        /// </summary>
        readonly IntPtr intPtrElementPlacement;

        public TElementPlacement ElementPlacement { get { return new TElementPlacement(intPtrElementPlacement); } }
    }

    public class TShellInfo : TElementInfo
    {
        public TShellAttributes Attributes;
        public TShellPlacement Placement;
        public THorizontalStructureQuantities Quantities;

        internal TShellInfo(IntPtr intPtr, DetailsType details) : base(intPtr, details)
        {
            if (this.details.HasFlag(DetailsType.Attributes))
                NativeIterface.ShellInfo_GetAttributes(intPtr, out Attributes);
            if (this.details.HasFlag(DetailsType.Placement))
                NativeIterface.ShellInfo_GetPlacement(intPtr, out Placement);
            if (this.details.HasFlag(DetailsType.Quantities))
                NativeIterface.ShellInfo_GetQuantities(intPtr, out Quantities);
        }

        internal override void Store()
        {
            base.Store();
            if (details.HasFlag(DetailsType.Attributes))
                NativeIterface.ShellInfo_SetAttributes(intPtr, Attributes);
            if (details.HasFlag(DetailsType.Placement))
                NativeIterface.ShellInfo_SetPlacement(intPtr, Placement);
            if (details.HasFlag(DetailsType.Quantities))
                NativeIterface.ShellInfo_SetQuantities(intPtr, Quantities);
        }

        /// <summary>
        /// Each read creates a new wrapper over Placement's pointer.
        /// </summary>
        public override TElementPlacement ElementPlacement { get { return Placement.ElementPlacement; } }
    }
}
