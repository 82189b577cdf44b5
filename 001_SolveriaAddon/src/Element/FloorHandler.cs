/*
 * Reports floor slabs from the active Revit document to the MelroBex handler layer: ListSlabs
 * yields the ids of placed floors, and GetSlabInfo loads one floor by id and fills a TSlabInfo
 * with the common host data plus, when requested, area, volume, perimeter, edge and per-material
 * layer quantities.
 */
using System;
using System.Collections.Generic;


using Autodesk.Revit.DB;

using Solveria.Common;

using MelroBex.Handlers;
using MelroBex.Handlers.Element;
using MelroBex.Handlers.Element.Definitions;

namespace Solveria.Addon.Element {
	
	class FloorHandler : BaseTypeHandler, ISlabHandler {
		
		public FloorHandler( ElementHandler baseHandler, AttributeHandler attributeHandler) : base( baseHandler, attributeHandler) {}
		
		public TElementOperation GetFeatures( TElementType aType) {
			return TElementOperation.List | TElementOperation.Get;
		}
		
		public void GetSlabInfo( DetailsType details, ref TSlabInfo info) {
			// The id comes from info.Header.Id, so callers must fill the header before calling; an
			// id that does not resolve to a Floor throws.
			using (Floor aF = this.baseHandler.App.ActiveUIDocument.Document.GetElement( ExtentionMethods.ElementId(info.Header.Id)) as Floor) {
				if( aF == null)
					throw new Exception();
				this.DumpHostElementsCommon( details, aF, info);
				if( details.HasFlag( DetailsType.Quantities)) {
					info.Quantities.TopSurface.Net		= aF.BT_NetArea();
					// The same net area is used for top and bottom faces.
					info.Quantities.BottomSurface.Net	= aF.BT_NetArea();
					// Index 0 of the returned pair is used as gross area and index 1 as gross
					// volume.
					double[] aGross	= aF.BT_GrossAreaVolume();
					info.Quantities.TopSurface.Gross	= aGross[0];
					info.Quantities.BottomSurface.Gross	= aGross[0];
					info.Quantities.Volume.Net			= aF.BT_NetVolume();
					info.Quantities.Volume.Gross		= aGross[1];
					info.Quantities.Perimeter			= aF.BT_Perimeter();
					// Edge surface is perimeter times thickness, e.g. a 20 m perimeter and 0.25 m
					// thickness give 5, with gross equal to net.
					info.Quantities.EdgeSurface.Net		= info.Quantities.Perimeter * aF.BT_Thickness();
					info.Quantities.EdgeSurface.Gross	= info.Quantities.EdgeSurface.Net;
					using (CompoundStructure aCS = aF.FloorType.GetCompoundStructure()) {
						HashSet<ElementId> aMaterialIds	= new HashSet<ElementId>();
						if( aCS != null)
							foreach( CompoundStructureLayer aLayer in aCS.GetLayers()) {
								ElementId aMaterialId	= aLayer.MaterialId;
								// Volume and area are queried per material, so the HashSet keeps a
								// material used in several layers from being reported more than
								// once; layers with no material are skipped.
								if( aMaterialId != ElementId.InvalidElementId && aMaterialIds.Add( aMaterialId)) {
									info.Quantities.CompositeQuantities.AddLayer( new TLayerQuantity() { 
										BuildingMaterialId	= aMaterialId.ToString(),
										Volume				= Solveria.Common.Utils.CovertToM3( aF.GetMaterialVolume( aMaterialId)),
										Surface				= Solveria.Common.Utils.CovertToM2( aF.GetMaterialArea( aMaterialId, false)),
									});
								}
							}
					}
				}
			}
		}
		
		/// <summary>
		/// Lazy iterator: the collector runs only when enumeration starts and is disposed when it
		/// ends; type elements are excluded so only placed floors are listed.
		/// </summary>
		public IEnumerable<string> ListSlabs() {
			using ( FilteredElementCollector col = new FilteredElementCollector(this.baseHandler.App.ActiveUIDocument.Document)) {
				ICollection<ElementId> aTemp	= col.WhereElementIsNotElementType().OfClass( typeof( Floor)).ToElementIds();
				foreach( var aId in aTemp)
					yield return aId.ToString();
			}			
		}
		
	}
	
}
