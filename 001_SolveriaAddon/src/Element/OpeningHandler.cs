/*
 * Lists, deletes and describes Revit Opening elements for the MelroBex handler layer.
 * GetOpeningInfo resolves an opening by id, fills common element data and geometry, then measures
 * the cut hole in a frame rotated to the host wall so that height and width can be read from a
 * bounding box. Placement is expressed as a horizontal distance from the start of the host's
 * location curve, plus the wall direction, the sill level and the shape.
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

	class OpeningHandler : BaseTypeHandler, IOpeningHandler {

		public OpeningHandler( ElementHandler baseHandler, AttributeHandler attributeHandler) : base( baseHandler, attributeHandler) {}
		
		/// <summary>
		/// Ids are matched as strings against every Opening in the document; ids that match nothing
		/// are ignored. Document.Delete needs an open transaction, so the caller must provide one.
		/// </summary>
		public void DeleteOpenings( IEnumerable<string> ids) {
			ICollection<ElementId> aDeleteIds	= new List<ElementId>();
			using (FilteredElementCollector col = new FilteredElementCollector(this.baseHandler.App.ActiveUIDocument.Document)) {
				foreach( Autodesk.Revit.DB.Element aO in col.OfClass( typeof( Opening)).Where( x => ids.Contains( x.Id.ToString()))) {
					aDeleteIds.Add( aO.Id);
				}
			}
			// The collector's using block has already closed here, so the deletion happens after
			// the collection is finished.
			this.baseHandler.App.ActiveUIDocument.Document.Delete( aDeleteIds);
		}

		public TElementOperation GetFeatures( TElementType aType) {
			return TElementOperation.List | TElementOperation.Get;
		}
		
		public void GetOpeningInfo( DetailsType details, ref TOpeningInfo info) {
			// An id that does not resolve to an Opening throws an ArgumentException naming the id.
			using (Opening aO = this.baseHandler.App.ActiveUIDocument.Document.GetElement( ExtentionMethods.ElementId( info.Header.Id)) as Opening) {
				if( aO == null)
					throw new ArgumentException( "Opening not found: " + info.Header.Id);
				this.DumpElementsCommon( details, aO, info);
				if( details.HasFlag( DetailsType.Geometry)) {
					if( aO.Host as Wall != null)
						info.Geometry.OutlineNormal	= ExtentionMethods.ToPoint3D( ( aO.Host as Wall).Orientation);
					this.DumpGeometry( aO.get_Geometry( new Autodesk.Revit.DB.Options()), info.Geometry);
				}
				
				// Stays 0 for openings without a host or with a host that is not a wall, so the
				// hole box is then taken unrotated.
				double aOriRotation = 0;
				if ( aO.Host != null) {
					info.Attributes.ParentId	= aO.Host.Id.ToString();
					// The angle from the wall orientation to the X axis about Z, e.g. an
					// orientation of (0,1,0) gives 3π/2, and rotating by it turns the orientation
					// onto X; along-wall extents then appear as Y differences.
					aOriRotation	= ( aO.Host as Wall)?.Orientation.AngleOnPlaneTo( XYZ.BasisX, XYZ.BasisZ) ?? 0;
				}
				
				Transform aTrafo	= Transform.CreateRotation( XYZ.BasisZ, aOriRotation);
				BoundingBoxXYZ aHoleBB	= aO.BT_GetCutHoleBoundary( aTrafo);
				
				// Height and width are always computed from the hole box but stored only when
				// attributes are requested; internal units are converted to metres.
				double aHeight	= UnitUtils.ConvertFromInternalUnits( aHoleBB.Max.Z - aHoleBB.Min.Z, UnitTypeId.Meters);
				double aWidth	= UnitUtils.ConvertFromInternalUnits( Math.Abs( aHoleBB.Max.Y - aHoleBB.Min.Y), UnitTypeId.Meters);
				
				if( details.HasFlag( DetailsType.Attributes)) {
					info.Attributes.Name		= aO.Name;
					info.Attributes.Height		= aHeight;
					info.Attributes.Width		= aWidth;
					info.Attributes.HasReveal	= false;
				}
				
				if( details.HasFlag( DetailsType.Placement)) {
					// Centre of the two BoundaryRect corners.
					XYZ aOMiddle	= ( aO.BoundaryRect[0] + aO.BoundaryRect[1]) / 2d;
					if( aO.Host?.Location is LocationCurve) {
						var aLC		= aO.Host.Location as LocationCurve;
						// Z is replaced by the curve start's Z so the distance below is measured
						// in that horizontal plane, not through the height difference.
						aOMiddle	= new XYZ( aOMiddle.X, aOMiddle.Y, aLC.Curve.GetEndPoint(0).Z);
						info.Placement.ObjectLocation	= aOMiddle.DistanceTo( aLC.Curve.GetEndPoint(0));
					} else
						info.Placement.ObjectLocation	= 0;
					info.Placement.ObjectLocation	= UnitUtils.ConvertFromInternalUnits( info.Placement.ObjectLocation, UnitTypeId.Meters);
					
					if( aO.Host as Wall != null) {
						XYZ aOri	= ( aO.Host as Wall).Orientation;
						if ( ( aO.Host as Wall).Flipped) {
							// A flipped wall reports its direction reversed.
							aOri = -aOri;
						}
						
						info.Placement.DirectionX	= aOri.X;
						info.Placement.DirectionY	= aOri.Y;
					}
					
					info.Placement.Lower				= UnitUtils.ConvertFromInternalUnits( aHoleBB.Min.Z, UnitTypeId.Meters);
					info.Placement.DirectionZFollowsWall= false;
					info.Placement.FixPoint				= TFixPoint.EFixPointCenter;

					info.Placement.ShapeType			= aO.IsRectBoundary ? TOpeningShapeType.ost_Rectangular : TOpeningShapeType.ost_none;
					// Openings not hosted by a wall (for example in floors or roofs) are marked
					// vertical.
					info.Placement.Vertical				= !( aO.Host as Wall != null);
				}
			}
		}
		
		public IEnumerable<string> ListOpenings() {
			using ( FilteredElementCollector col = new FilteredElementCollector(this.baseHandler.App.ActiveUIDocument.Document)) {
				ICollection<ElementId> aTemp	= col.WhereElementIsNotElementType().OfClass( typeof( Opening)).ToElementIds();
				foreach( var aId in aTemp)
					yield return aId.ToString();
			}
		}
		
	}
	
}
