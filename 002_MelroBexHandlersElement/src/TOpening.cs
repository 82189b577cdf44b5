/*
 * Interop structs for openings and library objects, plus the object and opening info wrappers. The
 * attribute structs use sequential layout, so their field order must match the native side.
 * Strings travel as fixed-size id types or as an inline byte buffer, and parameters stay behind a
 * native pointer that is wrapped when read. TObjectInfo and TOpeningInfo follow the shared
 * pattern: they read the groups flagged in details at construction and write the same groups back
 * in Store after base.Store.
 */
using MelroBex.Handlers.Element.Definitions;
using MelroBex.SolveriaGeometry;
using System;
using System.Runtime.InteropServices;

namespace MelroBex.Handlers.Element
{
	[StructLayout(LayoutKind.Sequential)]
	public struct TOpeningAttributes
	{
		public TStringId PenId;
		public TStringId MaterialId;
		public double Width;
		public double Height;
		public TLongStringId ObjectId;
		public TLongStringId ObjectTypeId;
		public TStringId ParentId;
		public TStringId Label;
		public TLongStringId Name;

		readonly IntPtr intPtrParameters;
		/// <summary>
		/// I1 marshals HasReveal as a single byte instead of the default four-byte boolean.
		/// </summary>
		[MarshalAs(UnmanagedType.I1)]
		public bool HasReveal;

		/// <summary>
		/// Each read wraps the same native parameter pointer in a new TObjectParameters.
		/// </summary>
		public TObjectParameters ObjectParameters { get { return new TObjectParameters(intPtrParameters); } }
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct TObjectAttributes
	{
		public TStringId MaterialId;
		public TStringId Pen;
		public TStringId LineType;
		public TLongStringId ObjectId;
		public TLongStringId ObjectTypeId;

		/// <summary>
		/// SizeConst embeds this buffer in the native struct as 256 inline bytes.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
		byte[] ObjectDocumentData;
		public TBool3 Placeable;
		public TBool3 Template;
		public TBool3 MissingDef;


		readonly IntPtr intPtrParameters;
		public TObjectParameters ObjectParameters { get { return new TObjectParameters(intPtrParameters); } }

		/// <summary>
		/// Text view of that buffer, converted by StringIdHelper both ways; the setter passes the
		/// buffer by ref so the helper can fill or replace it.
		/// </summary>
		public string ObjectDocument
		{
			get { return StringIdHelper.ToString(ObjectDocumentData); }
			set { StringIdHelper.Set(ref ObjectDocumentData, value); }
		}
	};

	public struct TObjectPlacement
	{
		public Point3D Position;
		public Point3D Offset;
		public double Angle;
		/// <summary>
		/// These bools have no MarshalAs, so default marshaling gives them four bytes each, unlike
		/// HasReveal.
		/// </summary>
		public bool FixedAngle;
		public bool Reflected;
		public double XRatio;
		public double YRatio;

		readonly IntPtr intPtrElementPlacement;
		public TElementPlacement ElementPlacement { get { return new TElementPlacement(intPtrElementPlacement); } }
	};

	public class TObjectInfo : TElementInfo
	{
		public TObjectAttributes Attributes;
		public TObjectPlacement Placement;
		public TObjectQuantities Quantities;

		internal TObjectInfo(IntPtr intPtr, DetailsType details) : base(intPtr, details)
		{
			if (this.details.HasFlag(DetailsType.Attributes))
				NativeIterface.ObjectInfo_GetAttributes(intPtr, out Attributes);
			if (this.details.HasFlag(DetailsType.Placement))
				NativeIterface.ObjectInfo_GetPlacement(intPtr, out Placement);
			if (this.details.HasFlag(DetailsType.Quantities))
				NativeIterface.ObjectInfo_GetQuantities(intPtr, out Quantities);
		}

		internal override void Store()
		{
			base.Store();
			if (details.HasFlag(DetailsType.Attributes))
				NativeIterface.ObjectInfo_SetAttributes(intPtr, Attributes);
			if (details.HasFlag(DetailsType.Placement))
				NativeIterface.ObjectInfo_SetPlacement(intPtr, Placement);
			if (details.HasFlag(DetailsType.Quantities))
				NativeIterface.ObjectInfo_SetQuantities(intPtr, Quantities);
		}

		public override TElementPlacement ElementPlacement { get { return Placement.ElementPlacement; } }
	}

	public class TOpeningInfo : TElementInfo
	{
		public TOpeningAttributes Attributes;
		public TOpeningPlacementStruct Placement;
		public TOpeningQuantities Quantities;

		internal TOpeningInfo(IntPtr intPtr, DetailsType details) : base(intPtr, details)
		{
			if (this.details.HasFlag(DetailsType.Attributes))
				NativeIterface.OpeningInfo_GetAttributes(intPtr, out Attributes);
			if (this.details.HasFlag(DetailsType.Placement))
				NativeIterface.OpeningInfo_GetPlacement(intPtr, out Placement);
			if (this.details.HasFlag(DetailsType.Quantities))
				NativeIterface.OpeningInfo_GetQuantities(intPtr, out Quantities);
		}

		internal override void Store()
		{
			base.Store();
			if (details.HasFlag(DetailsType.Attributes))
				NativeIterface.OpeningInfo_SetAttributes(intPtr, Attributes);
			if (details.HasFlag(DetailsType.Placement))
				NativeIterface.OpeningInfo_SetPlacement(intPtr, Placement);
			if (details.HasFlag(DetailsType.Quantities))
				NativeIterface.OpeningInfo_SetQuantities(intPtr, Quantities);
		}

		/// <summary>
		/// Openings expose no element placement: this always returns null. Note that Placement here
		/// uses TOpeningPlacementStruct, not TOpeningPlacement.
		/// </summary>
		public override TElementPlacement ElementPlacement { get { return null; } }
	}
}
