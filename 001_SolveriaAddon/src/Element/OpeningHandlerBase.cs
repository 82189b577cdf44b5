/*
 * Shared base for handlers of family instances whose family belongs to one BuiltInCategory given
 * at construction. Derived classes use ListElements, DeleteElements and GetElementInfo, which
 * filter all FamilyInstance elements by that category. GetElementInfo resolves the instance by id,
 * fills common data and symbol geometry, and then derives height, width and placement from level
 * and sill parameters, a hole bounding box taken in a frame rotated to the host, and the
 * instance's location point.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Autodesk.Revit.DB;

using Solveria.Common;

using MelroBex.Handlers;
using MelroBex.Handlers.Element;
using MelroBex.Handlers.Element.Definitions;

namespace Solveria.Addon.Element {
	
	class OpeningHandlerBase : BaseTypeHandler {
		
		/// <summary>
		/// Compared by integer value with each family's FamilyCategoryId to select the instances
		/// this handler covers.
		/// </summary>
		private readonly BuiltInCategory	TypeCategory;
		
		public OpeningHandlerBase( ElementHandler baseHandler, AttributeHandler attributeHandler, BuiltInCategory typeCategory) : base( baseHandler, attributeHandler) {
			
			this.TypeCategory	= typeCategory;
			
		}
		
		protected void DeleteElements( IEnumerable<string> ids) {
			ICollection<ElementId> aDeleteIds	= new List<ElementId>();
			using (FilteredElementCollector col = new FilteredElementCollector(this.baseHandler.App.ActiveUIDocument.Document)) {
				// Only instances that are both in TypeCategory and named in ids are deleted;
				// Document.Delete needs an open transaction from the caller.
				foreach( Autodesk.Revit.DB.Element aO in col.OfClass(typeof( FamilyInstance)).Where( x => ( x as FamilyInstance).Symbol.Family.FamilyCategoryId.IntegerValue == (int)this.TypeCategory).Where( x => ids.Contains( x.Id.ToString()))) {
					aDeleteIds.Add( aO.Id);
				}
			}
			this.baseHandler.App.ActiveUIDocument.Document.Delete( aDeleteIds);
		}
		
		/// <summary>
		/// Attributes and placement are ref parameters so derived handlers can pass the fields of
		/// their own info structs.
		/// </summary>
		protected void GetElementInfo( DetailsType details, TElementInfo info, ref TOpeningAttributes attributes, ref TOpeningPlacement placement) {
			using (FamilyInstance aOInst = this.baseHandler.App.ActiveUIDocument.Document.GetElement( ExtentionMethods.ElementId( info.Header.Id)) as FamilyInstance) {
				if( aOInst == null)
					throw new ArgumentException( "Instance not found: " + info.Header.Id);

				this.DumpElementsCommon( details, aOInst, info);
				if( details.HasFlag( DetailsType.Geometry)) {
					info.Geometry.OutlineNormal	= ExtentionMethods.ToPoint3D( aOInst.FacingOrientation);
					// Geometry comes from the family symbol, including non-visible objects, not
					// from the placed instance.
					this.DumpGeometry( aOInst.Symbol.get_Geometry( new Options() { IncludeNonVisibleObjects = true}), info.Geometry);
				}
				
				double aElevation		= ( aOInst.get_Parameter( BuiltInParameter.LEVEL_PARAM_OFFSET)).BT_AsDouble();
				double aOpHeight	= ( aOInst.get_Parameter( BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM)).BT_AsDouble();

				// Set only in the attributes branch, so ObjectLocation includes this offset only
				// when Attributes and Placement are both requested.
				double aBaseHeight		= 0;
				
				if( details.HasFlag( DetailsType.Attributes)) {
					attributes.Name	= aOInst.Symbol.Family.Name;
					
					double aOriRotation;
					if ( aOInst.Host != null) {
						attributes.ParentId	= aOInst.Host.Id.ToString();
						// Rotating by this angle aligns the host wall orientation with the X axis,
						// as in OpeningHandler.
						aOriRotation	= ( aOInst.Host as Wall).Orientation.AngleOnPlaneTo( XYZ.BasisX, XYZ.BasisZ);
					} else {
						aOriRotation	= aOInst.FacingOrientation.AngleOnPlaneTo( XYZ.BasisX, XYZ.BasisZ);
					}
					
					Transform aTrafo	= Transform.CreateRotation( XYZ.BasisZ, aOriRotation);
					BoundingBoxXYZ aHoleBB	= aOInst.BT_GetCutHoleBoundary( aTrafo);
					
					// Instance location point in the same rotated frame as the hole box, so its Y
					// can be compared with the box.
					XYZ aTransInstLoc	= aTrafo.OfPoint( ( aOInst.Location as LocationPoint).Point);
					
					this.DumpParameters( aOInst.Parameters, attributes.ObjectParameters);
					// Instance and then symbol parameters go into one collection.
					this.DumpParameters( aOInst.Symbol.Parameters, attributes.ObjectParameters);
					
					double aHeight	= UnitUtils.ConvertFromInternalUnits( aHoleBB.Max.Z - aHoleBB.Min.Z, UnitTypeId.Meters);
					double aWidth	= UnitUtils.ConvertFromInternalUnits( Math.Abs( aHoleBB.Max.Y - aHoleBB.Min.Y), UnitTypeId.Meters);
					
					// Offset along the wall from the insertion point to the hole centre, e.g. a
					// box from Y 2 to 4 and location Y 2.5 gives 0.5.
					aBaseHeight	= ( aHoleBB.Max.Y + aHoleBB.Min.Y) / 2 - aTransInstLoc.Y;
					
					if ( aOInst.Host as Wall != null && (aOInst.Host as Wall).Flipped) {
						// Flipped walls reverse this offset so it follows the flipped direction.
						aBaseHeight = - aBaseHeight;
					}
					
					attributes.Height	= ( aOInst.Symbol.get_Parameter( BuiltInParameter.DOOR_HEIGHT)).BT_AsDouble();
					// Without a height on the symbol, level offset minus sill height is used, e.g.
					// 3.0 and 1.0 give 2.0.
					if( attributes.Height == 0)
						attributes.Height	= aElevation - aOpHeight;
					
					// The height is never below the measured box height; a 2.0 from parameters
					// becomes 2.2 if the box is 2.2 tall.
					if( attributes.Height < aHeight) {
						attributes.Height = aHeight;
					}
					
					attributes.Width	= aWidth;
				}
				
				if( details.HasFlag( DetailsType.Placement)) {
					if( aOInst.Host?.Location is LocationCurve) {
						var aLC	= aOInst.Host.Location as LocationCurve;
						// HostParameter is made relative to the start of the host curve's
						// parameter range.
						placement.ObjectLocation	= aOInst.HostParameter - aLC.Curve.GetEndParameter(0);
					} else
						placement.ObjectLocation	= aOInst.HostParameter;
					placement.ObjectLocation	= UnitUtils.ConvertFromInternalUnits( placement.ObjectLocation + aBaseHeight, UnitTypeId.Meters);
					
					placement.DirectionX				= aOInst.FacingOrientation.X;
					placement.DirectionY				= aOInst.FacingOrientation.Y;
					placement.Lower						= aOpHeight;
					placement.DirectionZFollowsWall		= false;
					placement.FixPoint					= TFixPoint.EFixPointCenter;
				}
			}
		}
		
		public TElementOperation GetFeatures( TElementType aType) {
			return TElementOperation.List | TElementOperation.Get;
		}
		
		/// <summary>
		/// Lazy iterator: the category filter runs during enumeration while the collector is still
		/// open, and the collector is disposed when enumeration ends.
		/// </summary>
		protected IEnumerable<string> ListElements() {
			using (FilteredElementCollector col = new FilteredElementCollector(this.baseHandler.App.ActiveUIDocument.Document)) {
				IEnumerable<Autodesk.Revit.DB.Element> aTemp	= col.OfClass(typeof(FamilyInstance)).Where( x => ( x as FamilyInstance).Symbol.Family.FamilyCategoryId.IntegerValue == ( int)this.TypeCategory);
				foreach( var aId in aTemp)
					yield return aId.Id.ToString();
			}
		}
		
	}
	
}
