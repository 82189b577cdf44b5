/*
 * Reports Revit roofs to the MelroBex handler layer: ListRoofs yields the ids of placed roof
 * elements, and GetRoofInfo loads one roof by id and fills a TRoofInfo with common host data plus,
 * when quantities are requested, net and gross surfaces and volumes and per-material layer
 * quantities.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;

using Solveria.Common;

using MelroBex.Handlers;
using MelroBex.Handlers.Element;
using MelroBex.Handlers.Element.Definitions;

namespace Solveria.Addon.Element {
	
	class RoofHandler : BaseTypeHandler, IRoofHandler {
		
		public RoofHandler( ElementHandler baseHandler, AttributeHandler attributeHandler) : base( baseHandler, attributeHandler) {}
		
		public TElementOperation GetFeatures( TElementType aType) {
			return TElementOperation.List | TElementOperation.Get;
		}
		
		public void GetRoofInfo( DetailsType details, ref TRoofInfo info) {
			// RoofBase covers the roof element classes; an id that resolves to anything else
			// throws.
			using (RoofBase aR = this.baseHandler.App.ActiveUIDocument.Document.GetElement( ExtentionMethods.ElementId(info.Header.Id)) as RoofBase) {
				if( aR == null)
					throw new Exception();
				this.DumpHostElementsCommon( details, aR, info);
				if( details.HasFlag( DetailsType.Quantities)) {
					info.Quantities.BottomSurface.Net	= aR.BT_NetArea();
					// The top surface reuses the bottom values for both net and gross.
					info.Quantities.TopSurface.Net		= info.Quantities.BottomSurface.Net;
					info.Quantities.Volume.Net			= aR.BT_NetVolume();
					// Index 0 is used as gross area and index 1 as gross volume.
					double[] aGross	= aR.BT_GrossAreaVolume();
					info.Quantities.BottomSurface.Gross	= aGross[0];
					info.Quantities.TopSurface.Gross	= info.Quantities.BottomSurface.Gross;
					info.Quantities.Volume.Gross		= aGross[1];
					using (CompoundStructure aCS = aR.RoofType.GetCompoundStructure()) {
						HashSet<ElementId> aMaterialIds	= new HashSet<ElementId>();
						if( aCS != null)
							foreach( CompoundStructureLayer aLayer in aCS.GetLayers()) {
								ElementId aMaterialId	= aLayer.MaterialId;
								// The HashSet reports each material only once even if several
								// layers share it, since volume and area are already queried per
								// material; layers without a material are skipped.
								if( aMaterialId != ElementId.InvalidElementId && aMaterialIds.Add( aMaterialId)) {
									info.Quantities.CompositeQuantities.AddLayer( new TLayerQuantity() { 
										BuildingMaterialId	= aMaterialId.ToString(),
										Volume				= Solveria.Common.Utils.CovertToM3( aR.GetMaterialVolume( aMaterialId)),
										Surface				= Solveria.Common.Utils.CovertToM2( aR.GetMaterialArea( aMaterialId, false)),
									});
								}
							}
					}
				}
			}
		}
		
		public IEnumerable<string> ListRoofs() {
			using ( FilteredElementCollector col = new FilteredElementCollector(this.baseHandler.App.ActiveUIDocument.Document)) {
				// Type elements are excluded so only placed roofs are listed; the ids are
				// collected before the first yield.
				ICollection<ElementId> aTemp	= col.WhereElementIsNotElementType().OfClass( typeof( RoofBase)).ToElementIds();
				foreach( var aId in aTemp)
					yield return aId.ToString();
			}			
		}
		
	}
	
}
