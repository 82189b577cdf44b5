/*
 * Converts the exterior faces of selected Revit host elements into meter-based polygons held in an
 * AnchorData model, and turns that model back into generated families placed in the project.
 * LoadSandwichDefinitions should run before LoadFaces, because IsSandwichAnchors reads the stored
 * definitions to tag each polygon as an anchor polygon or a wind-load polygon. The polygons can be
 * exchanged as XML through the serialize methods and replaced by SetDataFromXmlString.
 * CreateAndPlaceEticsObjects then builds one family per polygon from a template, with an extruded
 * profile, label text and a material chosen by load number or anchor density. It loads those
 * families into the project and places them at the origin. All methods share the single AnchorData
 * instance.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.IFC;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using torderel;
using torderel.Model.Entity;
using torderel.ViewModel;
using Point = torderel.Model.Entity.Point;
using Outline = torderel.Model.Entity.Outline;

namespace torderel.Model.Revit
{
    public class BuildingGeometry
    {
        private const double EXTRUSION = 0.0026246719160105; // 0.8 mm in revit units (feet)
        private const string RFT_EXT = ".rft";
        private const string RFA_EXT = ".rfa";
        private const string ETICS_CATEGORY = "ETICS_kotveni";
        private const string ETICS_CATEGORY_TAG = "ETICS_kotveni_popiska";
        private const int WIND_LOAD_DIGITS = 3;
        private const int MAX_LOAD_COLOURS = 11;
        /// <summary>
        /// Sandwich id given to polygons whose host type has no sandwich definition; elsewhere it
        /// marks a polygon as a wind-load polygon rather than an anchor polygon.
        /// </summary>
        private const int DEFAULT_SANDWICH_ID = 0;

        /// <summary>
        /// Project document that receives the generated families, new sketch planes and model
        /// curves.
        /// </summary>
        private Document doc;
        /// <summary>
        /// Revit application, used to create family documents from templates and to reach the
        /// geometry creation factory.
        /// </summary>
        private Autodesk.Revit.ApplicationServices.Application app;

        public AnchorData AnchorData { get => etics; }
        /// <summary>
        /// Single model shared by every method; LoadFromXmlFile replaces it as a whole, while the
        /// other loaders overwrite only parts of it.
        /// </summary>
        private AnchorData etics = new AnchorData();

        public BuildingGeometry(Document doc, Autodesk.Revit.ApplicationServices.Application app)
        {
            this.doc = doc;
            this.app = app;
        }
        /// <summary>
        /// Picks the family template: the anchor template for sandwich polygons, the wind-load
        /// template otherwise.
        /// </summary>
        private string GetFamilyPath(bool anchors)
        {
            if (anchors)
            {
                return AnchorSettings.Instance.AnchorTemplateFamily;
            }
            return AnchorSettings.Instance.WindloadTemplateFamily;
        }
        /// <summary>
        /// Replaces the whole model, including geometry, conditions and sandwich definitions;
        /// without an argument it reads a fixed default file.
        /// </summary>
        public void LoadFromXmlFile(string xmlFile = null)
        {
            if (xmlFile is null) {
                xmlFile = "C:\\Users\\user\\Documents\\data-input.xml";
            }
            etics = WriteToXml.DeserializeElement<AnchorData>(xmlFile);
        }

        /// <summary>
        /// True when the element type id equals the Id of any stored sandwich definition; with no
        /// definitions loaded, every host counts as a wind-load host.
        /// </summary>
        private bool IsSandwichAnchors(ElementId id)
        {
            if (etics.SandwichDefinitions == null)
            {
                return false;
            }
            foreach (var item in etics.SandwichDefinitions)
            {
                if (item.Id == id.IntegerValue)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Rebuilds the polygon list from scratch, so earlier geometry is discarded. Each element
        /// is treated as a HostObject, and only the first exterior side face reference is used.
        /// Every group of sorted curve loops becomes one polygon, and for walls the coplanar faces
        /// of joined walls are appended as well.
        /// </summary>
        public void LoadFaces(IEnumerable<Element> references)
        {
            etics.Geometry = new Geometry();
            etics.Geometry.Polygons = new List<Polygon>();
            foreach (var refer in references)
            {
                var hostObject = refer as HostObject;
                // Only faces of the exterior shell layer are read; interior side faces are
                // ignored.
                var faceReferences = HostObjectUtils.GetSideFaces(hostObject, ShellLayerType.Exterior);
                var geometryObject = doc.GetElement(faceReferences[0]);
                Autodesk.Revit.DB.Face face = geometryObject.GetGeometryObjectFromReference(faceReferences[0]) as Autodesk.Revit.DB.Face;

                var faceNormal = face.ComputeNormal(new UV(0, 0)); //0,0 == center of face
                var oneFaceloop = face.GetEdgesAsCurveLoops();

                // SortCurveLoops groups the loops so that each outer loop comes first and its
                // inner loops follow it; each group turns into one Polygon with the outer loop as
                // its first polyline.
                var sortedLoops = ExporterIFCUtils.SortCurveLoops(oneFaceloop);

                foreach (var loopList in sortedLoops)
                {
                    var polygon = new Polygon();
                    // The host type id is stored only when it matches a sandwich definition, which
                    // later selects the anchor template and material.
                    polygon.SandwichDefinitionId = IsSandwichAnchors(hostObject.GetTypeId()) ? hostObject.GetTypeId().IntegerValue : DEFAULT_SANDWICH_ID;
                    polygon.Polylines = new List<Polyline>();
                    polygon.Normal = GetPoint(faceNormal);

                    foreach (var loop in loopList)
                    {
                        // Orientation against the face normal decides the role: a loop turning
                        // counterclockwise is an outline, and the other direction is a hole.
                        bool isCounterclockwise = loop.IsCounterclockwise(faceNormal);
                        Polyline polyline = null;
                        if (isCounterclockwise)
                            polyline = new Outline();
                        else polyline = new Hole();

                        foreach (var curve in loop)
                        {
                            // Only the end point of each curve is kept, so every vertex appears
                            // once; the closing edge back to the first point is added later when
                            // curves are rebuilt.
                            XYZ point = curve.GetEndPoint(1);
                            polyline.Add(GetPoint(point));
                        }

                        polygon.Polylines.Add(polyline);
                    }
                    etics.Geometry.Polygons.Add(polygon);
                }

                if (hostObject is Wall)
                {
                    var opt = new Options();
                    opt.ComputeReferences = true;
                    // Taken before any neighbour polygon is added, so neighbour holes attach to
                    // the last polygon present at this point rather than to the neighbour
                    // outlines.
                    var addedPolygon = etics.Geometry.Polygons.LastOrDefault();
                    // Joined walls at both ends are scanned; a wall joined at both ends is visited
                    // twice, which adds its faces twice.
                    var neighbours = GetWallNeighbours(hostObject);

                    foreach (var neighbour in neighbours)
                    {
                        var neighbourGeometry = neighbour.get_Geometry(opt);
                        foreach (var geoObj in neighbourGeometry)
                        {
                            Solid solid = geoObj as Solid;
                            if (solid != null)
                            {
                                foreach (Autodesk.Revit.DB.Face solFace in solid.Faces)
                                {
                                    var solNormal = solFace.ComputeNormal(new UV(0, 0));
                                    // A neighbour face facing the same way as the host face, whose
                                    // origin coincides exactly with the host face origin,
                                    // contributes each of its loops as a separate outline polygon.
                                    if (solNormal.IsAlmostEqualTo(faceNormal))
                                    {
                                        var planar = (solFace as PlanarFace);
                                        var zOrigin = planar.Origin.DistanceTo((face as PlanarFace).Origin);
                                        if (zOrigin == 0)
                                        {
                                            var oneFaceloop2 = solFace.GetEdgesAsCurveLoops();
                                            var sortedLoops2 = ExporterIFCUtils.SortCurveLoops(oneFaceloop2);

                                            foreach (var loopList2 in sortedLoops2)
                                            {
                                                foreach (var loop2 in loopList2)
                                                {
                                                    // Every loop of the neighbour face becomes its own
                                                    // polygon, holes included, and keeps the host's
                                                    // sandwich id.
                                                    var polygon2 = new Polygon();
                                                    polygon2.SandwichDefinitionId = IsSandwichAnchors(hostObject.GetTypeId()) ? hostObject.GetTypeId().IntegerValue : DEFAULT_SANDWICH_ID;
                                                    Polyline polyline2 = new Outline();
                                                    polygon2.Normal = GetPoint(solNormal);
                                                    foreach (var curve in loop2)
                                                    {
                                                        // Start points are used here, unlike the host loops,
                                                        // but each vertex is still recorded once per curve.
                                                        XYZ point = curve.GetEndPoint(0);
                                                        polyline2.Add(GetPoint(point));
                                                    }
                                                    polygon2.Polylines.Add(polyline2);
                                                    etics.Geometry.Polygons.Add(polygon2);
                                                }
                                            }
                                            // Skips the opposite-direction test for this face,
                                            // since a face matching the host normal cannot also
                                            // match its reverse.
                                            continue;
                                        }
                                    }
                                    // A neighbour face whose normal points opposite to the host
                                    // face, with a coinciding origin, contributes its loops as
                                    // holes in the host polygon.
                                    XYZ normalReverse = solNormal.Negate();
                                    if (normalReverse.IsAlmostEqualTo(faceNormal))
                                    {
                                        var planar3 = (solFace as PlanarFace);
                                        var zOrigin = planar3.Origin.DistanceTo((face as PlanarFace).Origin);
                                        if (zOrigin == 0)
                                        {
                                            var oneFaceloop3 = solFace.GetEdgesAsCurveLoops();
                                            var sortedLoops3 = ExporterIFCUtils.SortCurveLoops(oneFaceloop3);

                                            foreach (var loopList3 in sortedLoops3)
                                            {
                                                foreach (var loop3 in loopList3)
                                                {
                                                    Polyline polyline3 = new Hole();
                                                    foreach (var curve in loop3)
                                                    {
                                                        XYZ point = curve.GetEndPoint(0);
                                                        polyline3.Add(GetPoint(point));
                                                    }
                                                    // If no polygon existed yet, the hole loops are
                                                    // dropped.
                                                    if (addedPolygon != null)
                                                        addedPolygon.Polylines.Add(polyline3);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Writes the whole model to a fixed output file.
        /// </summary>
        public void WriteXmlFile()
        {
            WriteToXml.SerializeElement<AnchorData>(etics, "C:\\Users\\user\\Documents\\hmozdinky.xml");
        }

        public string GetXmlString()
        {
            return WriteToXml.SerializeToString<AnchorData>(etics);
        }
        /// <summary>
        /// Only the geometry is taken from the incoming XML; the wind conditions and sandwich
        /// definitions already in the model are kept.
        /// </summary>
        public void SetDataFromXmlString(string data)
        {
            var reloadData = WriteToXml.DeserializeFromString<AnchorData>(data);
            etics.Geometry =  reloadData.Geometry;
        }

        /// <summary>
        /// Stores the site conditions in the model. A non-positive wind speed leaves the previous
        /// speed unchanged, while every other value is always overwritten.
        /// </summary>
        public void SetConditions(int windCategory, int terrainCatIndex, double terrainDist, double windSpeed = 0, double terrainAltitude = 0, double siteCoastDist = 0, double siteUrbanAreaDist = 0)
        {
            if (windSpeed > 0) etics.WindSpeed = windSpeed;
            etics.WindCategory = windCategory;
            etics.TerrainCategory = terrainCatIndex;
            etics.TerrainDistance = terrainDist;
            etics.TerrainAltitude = terrainAltitude;
            etics.SiteCoastDistance = siteCoastDist;
            etics.SiteUrbanAreaDistance = siteUrbanAreaDist;
        }
        /// <summary>
        /// Replaces any previous definitions with one per view model, copying the anchor properties
        /// from each item's selected anchor.
        /// </summary>
        public void LoadSandwichDefinitions(System.Collections.ObjectModel.ObservableCollection<SandwichAnchorViewModel> sandwiches)
        {
            etics.SandwichDefinitions = new List<SandwichDefinition>();
            foreach (var item in sandwiches)
            {
                SandwichDefinition sandwichDef = new SandwichDefinition();
                sandwichDef.Id = item.Id;
                sandwichDef.Name = item.SandwichName;
                sandwichDef.InsulationType = item.Insulation;
                sandwichDef.UnderlayType = item.Substrate;
                sandwichDef.AnchorName = item.SelectedAnchor.Name;
                sandwichDef.MontageType = item.SelectedAnchor.Montage;
                sandwichDef.Rpanel = item.SelectedAnchor.Rpanel;
                sandwichDef.Rjoint = item.SelectedAnchor.Rjoint;
                sandwichDef.Nrk = item.SelectedAnchor.Nrk;
                sandwichDef.SystemKlasse = item.SelectedAnchor.SystemKlasse;
                sandwichDef.EticsDensity = item.SelectedAnchor.EticsDensity;
                sandwichDef.AnchorSchema = item.SelectedAnchor.Schema;

                etics.SandwichDefinitions.Add(sandwichDef);
            }
        }

        /// <summary>
        /// Reads a JSON value as a double. A token that casts directly to a number is returned as
        /// is. If the cast throws FormatException, the text is parsed with the invariant culture,
        /// allowing only digits and a decimal point, so "12.5" gives 12.5. A missing token or any
        /// text that still fails returns defaultValue.
        /// </summary>
        double DoubleValue(JToken? token, double defaultValue = 0)
        {
            if (token is null) return defaultValue;

            try
            {
                double? castResult = (double?)token;
                if (castResult.HasValue)
                {
                    return castResult.Value;
                }
            }
            catch (System.FormatException fex) { /* token is not castable to double here */ }

            // With AllowDecimalPoint alone, a leading sign, exponent, thousands separator or
            // surrounding white space makes this parse fail.
            if (double.TryParse(token.ToString(), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double d))
            {
                return d;
            }
            return defaultValue;
        }

        /// <summary>
        /// Builds the definitions from JSON objects keyed by element id. Entries with no "anchor"
        /// value, or an empty one, are skipped, so those types never count as sandwich hosts. A
        /// missing name falls back to the id text.
        /// </summary>
        public void LoadSandwichDefinitions(Dictionary<ElementId, JObject> composites)
        {
            etics.SandwichDefinitions = new List<SandwichDefinition>();
            foreach (var item in composites)
            {
                var composite = item.Value;
                SandwichDefinition sandwichDef = new SandwichDefinition();
                JToken? prop;

                // The definition Id is parsed from the ElementId text, so it matches the
                // IntegerValue that IsSandwichAnchors compares against.
                sandwichDef.Id = int.Parse(item.Key.ToString());
                if (composite.TryGetValue("name", out prop))
                {
                    sandwichDef.Name = prop.ToString();
                }
                else
                {
                    sandwichDef.Name = item.Key.ToString();
                }
                if (composite.TryGetValue("anchor", out prop))
                {
                    sandwichDef.AnchorName = prop.ToString();
                }
                else
                {
                    continue;
                }

                if (sandwichDef.AnchorName.Length == 0)
                    continue;

                if (composite.TryGetValue("insulation_type", out prop))
                {
                    sandwichDef.InsulationType = prop.ToString();
                }
                if (composite.TryGetValue("usage_category", out prop))
                {
                    sandwichDef.UnderlayType = prop.ToString();
                }
                if (composite.TryGetValue("montage", out prop))
                {
                    sandwichDef.MontageType = prop.ToString();
                }

                // The JObject indexer yields null for an absent key, and DoubleValue turns that
                // into 0.
                sandwichDef.Rpanel = DoubleValue(composite["rpanel"]);
                sandwichDef.Rjoint = DoubleValue(composite["rjoint"]);
                sandwichDef.Nrk = DoubleValue(composite["in_situ_force"]);

                if (composite.TryGetValue("system_class", out prop))
                {
                    // A system class that fails to parse is stored as 0.
                    int result; int.TryParse(prop.ToString(), out result);
                    sandwichDef.SystemKlasse = result;
                }
                
                sandwichDef.EticsDensity = DoubleValue(composite["density"]);
                
                if (composite.TryGetValue("schema", out prop))
                {
                    var schem = prop.ToString();
                    // The schema letter maps to a number: "T" gives 0, "W" gives 1, and any other
                    // text gives 2.
                    sandwichDef.AnchorSchema = schem == "T"? 0 : (schem == "W" ? 1 : 2);
                }

                etics.SandwichDefinitions.Add(sandwichDef);
            }
        }

        /// <summary>
        /// Lazily yields the walls joined to this wall at its location curve ends, excluding the
        /// wall itself. It expects the element's Location to be a LocationCurve.
        /// </summary>
        IEnumerable<HostObject> GetWallNeighbours(HostObject wall)
        {
            var locationCurve = wall.Location as LocationCurve;
            // Index 0 and 1 are the two ends of the location curve.
            for (int i = 0; i < 2; i++)
            {
                var joinedElems = locationCurve.get_ElementsAtJoin(i);
                if (joinedElems != null && (!joinedElems.IsEmpty))
                {
                    for (int j = 0; j < joinedElems.Size; j++)
                    {
                        var item = joinedElems[j];
                        if (item is Autodesk.Revit.DB.Wall && item.Id != wall.Id)
                        {
                            yield return item as Autodesk.Revit.DB.Wall;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Draws every stored polygon as grouped model curves in the active view inside one
        /// transaction, so that the extracted geometry can be inspected.
        /// </summary>
        public void SketchWallFace()
        {
            var view = doc.ActiveView;
            var creapp = app.Create;
            var credoc = doc.Create;
            using (Transaction trans = new Transaction(doc))
            {
                trans.Start("Wall Profile");
                // Each polygon gets its own colour: red steps down by 25 and green up by 25, so
                // the first two polygons get (255,0,0) and (230,25,0).
                byte color = 255;//from 255 to 0
                byte color1 = 0;//from 0 to 255
                foreach (var poly in etics.Geometry.Polygons)
                {
                    if (color < 0) color = 255;
                    if (color1 > 255) color1 = 0;
                    SketchElement(poly, creapp, credoc, view, new Autodesk.Revit.DB.Color(color, color1, 0));
                    color -= 25;
                    color1 += 25;
                }
                trans.Commit();
            }
        }

        /// <summary>
        /// Creates one family per polygon and places an instance of each in the project. The
        /// progress callback gets the current index, the total count and a message. It returns true
        /// once at least one family symbol was placed.
        /// </summary>
        public bool CreateAndPlaceEticsObjects(Action<int,int, string> progress,string doneMessage = null)
        {
            int i = 0;
            int lenght = etics.Geometry.Polygons.Count;
            List<double> orderedWindLoads = new List<double>();
            // Only wind-load polygons take part in the load ranking; anchor polygons keep their
            // own data.
            foreach (var polygon in etics.Geometry.Polygons)
            {
                if (polygon.SandwichDefinitionId != DEFAULT_SANDWICH_ID)
                    continue;

                double rounded = Math.Round(polygon.WindLoad, WIND_LOAD_DIGITS);
                if (!orderedWindLoads.Contains(rounded))
                    orderedWindLoads.Add(rounded);
            }

            // Distinct wind loads, rounded to three digits and sorted ascending, define the load
            // numbers. For example, loads 0.5, 0.8 and 0.5 give the list [0.5, 0.8].
            orderedWindLoads = orderedWindLoads.OrderBy(x => x).ToList();

            List<Family> loadFamilyList = new List<Family>();
            for (i = 0; i < lenght; i++)
            {
                Polygon polygon = etics.Geometry.Polygons[i];

                if (polygon.SandwichDefinitionId == DEFAULT_SANDWICH_ID)
                {

                    var j = orderedWindLoads.FindIndex(a => a == Math.Round(polygon.WindLoad, WIND_LOAD_DIGITS));
                    // The load number is the rank plus one, capped at MAX_LOAD_COLOURS. With the
                    // list [0.5, 0.8], a load of 0.8 gets number 2, and the twelfth and every
                    // higher distinct load all get 11.
                    j++; // zero cathegory not alllowed

                    if (j < MAX_LOAD_COLOURS)
                        polygon.LoadNumber = j;
                    else
                        polygon.LoadNumber = MAX_LOAD_COLOURS; // max index == 11                
                }

                progress.Invoke(i, lenght, $"Creating polygon");
                // A null family is still added, so loadFamilyList stays aligned by index with the
                // polygon list when instances are placed below.
                loadFamilyList.Add(CreateEticsObject(doc, app, polygon));
            }

            progress.Invoke(lenght, lenght, $"Placing instances");

            var trueAreaCalculated = false;
            List<FamilyInstance> placedIstances = new List<FamilyInstance>();
            using (Transaction trans = new Transaction(doc))
            {
                trans.Start("Place family instance");
                i = 0;
                foreach (var lFamily in loadFamilyList)
                {
                    // Skipped polygons still advance i, which keeps the index pointing at the
                    // matching polygon.
                    if (lFamily is null)
                    {
                        i++;
                        continue;
                    }

                    Polygon polygon = null;
                    if (i < etics.Geometry.Polygons.Count)
                    {
                        polygon = etics.Geometry.Polygons[i];
                    }

                    // The family gets a unique name: the template path with ".rft" replaced by an
                    // underscore and a new GUID. For example, a template named Load.rft becomes
                    // Load_ followed by the GUID.
                    string famName = GetFamilyPath(polygon is not null && polygon.SandwichDefinitionId != DEFAULT_SANDWICH_ID).Replace(RFT_EXT, $"_{Guid.NewGuid().ToString()}");
                    // Only the part after the last backslash is kept, so the name holds no folder.
                    famName = famName.Substring(famName.LastIndexOf('\\') + 1);
                    lFamily.Name = famName;

                    var fId = lFamily.GetFamilySymbolIds().FirstOrDefault();
                    if (fId != null && fId != ElementId.InvalidElementId)
                    {
                        var fSymbol = doc.GetElement(fId) as FamilySymbol;
                        if (!fSymbol.IsActive)
                        {
                            fSymbol.Activate();
                        }
                        trueAreaCalculated = true;
                        fSymbol.Name = famName;
                        // The instance goes at the origin because the profile was drawn in project
                        // coordinates inside the family.
                        var fI = doc.Create.NewFamilyInstance(new XYZ(), fSymbol, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                        fI.Name = famName;
                        placedIstances.Add(fI);
                    }

                    i++;
                }
                trans.Commit();
            }

            using (Transaction trans = new Transaction(doc))
            {
                trans.Start("Set anchors area parameter");
                foreach (var fI in placedIstances)
                {
                    // The area is read in a separate, later transaction, because the computed host
                    // area is available only after the placing transaction has committed.
                    var area = fI.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
                    if (area <= 0) continue;

                    // The value is written to the type parameter named for the current language; a
                    // template without that parameter is left unchanged.
                    var parameter = fI.Symbol.LookupParameter(GetAreaParamName());

                    if (parameter != null)
                        parameter.Set(area);
                }
                trans.Commit();
            }
            return trueAreaCalculated;
        }
        /// <summary>
        /// Creates and places one family per polygon like the other overload, but without load
        /// numbering, family renaming or copying the area; polygons whose family creation fails are
        /// left out.
        /// </summary>
        public void CreateAndPlaceEticsObjects(string xmlData)
        {
            List<Family> loadFamilyList = new List<Family>();
            foreach (var polygon in etics.Geometry.Polygons)
            {
                Family lFamily = CreateEticsObject(doc, app, polygon);
                if (lFamily is not null)
                    loadFamilyList.Add(lFamily);
            }

            List<FamilyInstance> placedIstances = new List<FamilyInstance>();
            using (Transaction trans = new Transaction(doc))
            {
                trans.Start("Place family instance");
                foreach (var lFamily in loadFamilyList)
                {
                    var id = lFamily.GetFamilySymbolIds().FirstOrDefault();
                    if (id != ElementId.InvalidElementId)
                    {
                        var symbol = doc.GetElement(id) as FamilySymbol;
                        if (!symbol.IsActive)
                        {
                            symbol.Activate();
                        }
                        var familyInstance = doc.Create.NewFamilyInstance(new XYZ(), symbol, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                        placedIstances.Add(familyInstance);
                    }
                }
                trans.Commit();
            }
        }
        /// <summary>
        /// Builds a family document from a template for one polygon and returns the family loaded
        /// into targetDoc, or null when the density is skipped or creation fails.
        /// </summary>
        private Family CreateEticsObject(Document targetDoc, Autodesk.Revit.ApplicationServices.Application app, Polygon polygon)
        {
            // ignore generation of too dense fasteners
            if(polygon.AnchorDensity > 16) return null;

            Family loadFamily = null;
            Document loadFamilyDoc = null;

            try
            {
                // A positive sandwich id selects the anchor template; 0 selects the wind-load
                // template.
                loadFamilyDoc = app.NewFamilyDocument(GetFamilyPath(polygon.SandwichDefinitionId > 0));
                var famCreat = loadFamilyDoc.FamilyCreate;
                var creapp = app.Create;
                Extrusion arextrusion = null;
                using (Transaction popiskaTransaction = new Transaction(loadFamilyDoc))
                {
                    popiskaTransaction.Start("Create lines");
                    // One curve array per polyline, with the outline first and any holes after it,
                    // forms the extrusion profile.
                    var curvesArray = GetCurvesArrayFromPolygon(polygon, creapp);
                    var loop = GetCurveLoopFromCurveArray(curvesArray[0], creapp);

                    // The sketch plane starts as the plane of the outline loop; the branches below
                    // may rebuild its basis according to the sign pattern of the normal.
                    var plane = loop.GetPlane();

                    //adjust face normal
                    if (polygon.Normal.X < 0 && polygon.Normal.Y > 0 && polygon.Normal.Z == 0)
                    {
                        // For faces with a horizontal normal, the X basis is set horizontal and
                        // the Y basis straight up, so the model text stands upright. For example,
                        // a normal of (0,-1,0) gives the X basis (1,0,0) and the Y basis (0,0,1).
                        plane = Plane.CreateByOriginAndBasis(plane.Origin, new XYZ(-1 * Math.Abs(plane.Normal.Y), -1 * Math.Abs(plane.Normal.X), 0), new XYZ(0, 0, 1));
                    }
                    else if (polygon.Normal.X > 0 && polygon.Normal.Y > 0 && polygon.Normal.Z == 0)
                    {
                        plane = Plane.CreateByOriginAndBasis(plane.Origin, new XYZ(-1 * Math.Abs(plane.Normal.Y), Math.Abs(plane.Normal.X), 0), new XYZ(0, 0, 1));
                    }
                    else if (polygon.Normal.X == 0 && polygon.Normal.Y < 0 && polygon.Normal.Z == 0)
                    {
                        plane = Plane.CreateByOriginAndBasis(plane.Origin, new XYZ(Math.Abs(plane.Normal.Y), 0, 0), new XYZ(0, 0, 1));
                    }
                    else if (polygon.Normal.X == 0 && polygon.Normal.Y > 0 && polygon.Normal.Z == 0)
                    {
                        plane = Plane.CreateByOriginAndBasis(plane.Origin, new XYZ(-1 * Math.Abs(plane.Normal.Y), 0, 0), new XYZ(0, 0, 1));
                    }
                    else if (polygon.Normal.X < 0 && polygon.Normal.Y == 0 && polygon.Normal.Z > 0)
                    {
                        // For normals with a vertical component, the plane axes are swapped or
                        // negated instead, which turns the text within the face. The zero checks
                        // compare components exactly.
                        plane = Plane.CreateByOriginAndBasis(plane.Origin, plane.YVec.Negate(), plane.XVec);
                    }
                    else if (polygon.Normal.X > 0 && polygon.Normal.Y == 0 && polygon.Normal.Z < 0)
                    {
                        plane = Plane.CreateByOriginAndBasis(plane.Origin, plane.YVec.Negate(), plane.XVec);
                    }
                    else if (polygon.Normal.X == 0 && polygon.Normal.Y > 0 && polygon.Normal.Z > 0)
                    {
                        plane = Plane.CreateByOriginAndBasis(plane.Origin, plane.XVec.Negate(), plane.YVec.Negate());
                    }
                    else if (polygon.Normal.X == 0 && polygon.Normal.Y > 0 && polygon.Normal.Z < 0)
                    {
                        plane = Plane.CreateByOriginAndBasis(plane.Origin, plane.XVec.Negate(), plane.YVec.Negate());
                    }
                    else if (plane.Normal.X > 0 && plane.Normal.Y == 0 && plane.Normal.Z > 0)
                    {
                        plane = Plane.CreateByOriginAndBasis(plane.Origin, plane.YVec, plane.XVec.Negate());
                    }
                    else if (plane.Normal.X < 0 && plane.Normal.Y == 0 && plane.Normal.Z < 0)
                    {
                        plane = Plane.CreateByOriginAndBasis(plane.Origin, plane.YVec, plane.XVec.Negate());
                    }

                    SketchPlane sp = SketchPlane.Create(loadFamilyDoc, plane);

                    if (polygon.SandwichDefinitionId > 0)
                    {

                        var text = GetAnchorText();
                        // The label is added only when a definition with this id exists; the
                        // extrusion and material are created either way.
                        var sandwichDef = etics.SandwichDefinitions.Where(x => x.Id == polygon.SandwichDefinitionId).FirstOrDefault();
                        if (sandwichDef != null)
                        {
                            ModelText txt = famCreat.NewModelText(String.Format(text, polygon.AnchorDensity, sandwichDef.AnchorName), null, sp, new XYZ(0, 0, 0), HorizontalAlign.Center, 0.005249343832021);
                            txt.Subcategory = loadFamilyDoc.Settings.Categories.get_Item(BuiltInCategory.OST_GenericModel).SubCategories.get_Item(ETICS_CATEGORY_TAG);
                        }
                        // The extrusion uses the whole profile, so hole loops cut openings in it.
                        arextrusion = famCreat.NewExtrusion(true, curvesArray, sp, EXTRUSION);
                        // The offsets centre the thin extrusion on the face plane, half its
                        // thickness on each side.
                        arextrusion.StartOffset = -0.5 * EXTRUSION;
                        arextrusion.EndOffset = 0.5 * EXTRUSION;

                        arextrusion.Subcategory = loadFamilyDoc.Settings.Categories.get_Item(BuiltInCategory.OST_GenericModel).SubCategories.get_Item(ETICS_CATEGORY);
                        // The material name is built from the density; for example, a density of 6
                        // looks up "ETICS_6". A missing material throws, and the catch below shows
                        // the message and returns null.
                        var materID = Utils.FindElementIdByName<Material>(loadFamilyDoc, $"ETICS_{polygon.AnchorDensity}");
                        if (materID != null)
                            arextrusion.get_Parameter(BuiltInParameter.MATERIAL_ID_PARAM).Set(materID);
                        else
                            throw new Exception("Material not found");

                        // A family document keeps its types in its FamilyManager, not as symbols
                        // (those exist only once loaded), so each type is made current and set.
                        var familyManager = loadFamilyDoc.FamilyManager;
                        foreach (FamilyType familyType in familyManager.Types)
                        {
                            familyManager.CurrentType = familyType;
                            familyManager.Set(familyManager.get_Parameter(GetAnchorPcsParamName()), polygon.AnchorDensity);
                            familyManager.Set(familyManager.get_Parameter(GetAnchorParamName()), GetAnchorNameById(polygon.SandwichDefinitionId));
                            double vol = arextrusion.GetMaterialVolume(materID);
                            // Dividing the material volume by the extrusion thickness gives the
                            // face area of the extrusion with its holes removed.
                            double volFromCalculation = vol / EXTRUSION;
                            familyManager.Set(familyManager.get_Parameter(GetAreaParamName()), volFromCalculation);
                        }
                    }
                    else
                    {
                        // The first line shows the wind load, and the second shows the push load
                        // with a leading minus, both rounded to three digits.
                        string windText = " {0} kN/m²\n-{1} kN/m²";
                        ModelText txt = famCreat.NewModelText(String.Format(windText, Math.Round(polygon.WindLoad, WIND_LOAD_DIGITS), Math.Round(polygon.WindLoadPush, WIND_LOAD_DIGITS)), null, sp, new XYZ(0, 0, 0), HorizontalAlign.Center, 0.005249343832021);
                        txt.Subcategory = loadFamilyDoc.Settings.Categories.get_Item(BuiltInCategory.OST_GenericModel).SubCategories.get_Item(ETICS_CATEGORY_TAG);
                        arextrusion = famCreat.NewExtrusion(true, curvesArray, sp, EXTRUSION);
                        arextrusion.StartOffset = -0.5 * EXTRUSION;
                        arextrusion.EndOffset = 0.5 * EXTRUSION;

                        arextrusion.Subcategory = loadFamilyDoc.Settings.Categories.get_Item(BuiltInCategory.OST_GenericModel).SubCategories.get_Item(ETICS_CATEGORY);
                        // The material is chosen by load number with two digits; for example, load
                        // number 3 looks up "LOAD_03".
                        ElementId materID = Utils.FindElementIdByName<Material>(loadFamilyDoc, String.Format("LOAD_{0:00}", polygon.LoadNumber));
                        if (materID != null)
                            arextrusion.get_Parameter(BuiltInParameter.MATERIAL_ID_PARAM).Set(materID);
                        else
                            throw new Exception("Material not found");
                    }
                    popiskaTransaction.Commit();
                }
                // Loading happens after the transaction has committed, so the project receives the
                // finished family.
                loadFamily = loadFamilyDoc.LoadFamily(targetDoc);
            }
            catch (Exception ex)
            {
                // Any failure is reported to the user and the method returns null, which the
                // callers skip.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (loadFamilyDoc != null)
                {
                    // The family document is always closed without saving; only the copy loaded
                    // into the project remains.
                    loadFamilyDoc.Close(false);
                }
            }
            return loadFamily;
        } 
        
        private void RotateElement(Document doc, Element element)
        {
            XYZ p1 = new XYZ(10, 20, 0);
            XYZ p2 = new XYZ(10, 20, 30);
            Line axis = Line.CreateBound(p1, p2);
            ElementTransformUtils.RotateElement(doc, element.Id, axis, Math.PI * 60 / 180);
        }
        /// <summary>
        /// Draws all polylines of a polygon as model curves on the outline's plane, colours each
        /// curve in the view and groups them.
        /// </summary>
        private void SketchElement(Polygon polygon, Autodesk.Revit.Creation.Application creapp, Autodesk.Revit.Creation.Document credoc, Autodesk.Revit.DB.View view, Autodesk.Revit.DB.Color color)
        {
            // All polylines are flattened into one array here, outline and holes together, so they
            // can be drawn as model curves in one call.
            var curveArray = GetCurvesFromPolygon(polygon, creapp);

            if (!curveArray.IsEmpty)
            {
                // The plane comes from the first polyline, the outline; a hole's edges do not
                // continue the outline's loop.
                var loop = GetCurveLoopFromCurveArray(GetCurvesArrayFromPolygon(polygon, creapp)[0], creapp);
                var plane = loop.GetPlane();
                SketchPlane sp = SketchPlane.Create(doc, plane);
                ModelCurveArray modelCurve = credoc.NewModelCurveArray(curveArray, sp);

                ICollection<ElementId> elementIds = new List<ElementId>();
                foreach (ModelCurve ele in modelCurve)
                {
                    OverrideGraphicSettings settings = view.GetElementOverrides(ele.Id);
                    settings.SetProjectionLineColor(color);
                    view.SetElementOverrides(ele.Id, settings);
                    elementIds.Add(ele.Id);
                }
                // Grouping keeps the curves of one polygon together as a single element.
                credoc.NewGroup(elementIds);
            }
        }
        /// <summary>
        /// CurveLoop.Create needs the curves to join end to end, which holds for a single
        /// polyline's edges.
        /// </summary>
        private CurveLoop GetCurveLoopFromCurveArray(CurveArray curveArray, Autodesk.Revit.Creation.Application creapp)
        {
            IList<Curve> curves = new List<Curve>();
            foreach (Curve c in curveArray)
            {
                curves.Add(c);
            }
            return CurveLoop.Create(curves);
        }
        /// <summary>
        /// Rebuilds every edge of every polyline as a straight line in feet, including the closing
        /// edge from the last vertex back to the first.
        /// </summary>
        private CurveArray GetCurvesFromPolygon(Polygon polygon, Autodesk.Revit.Creation.Application creapp)
        {
            CurveArray curveArray = creapp.NewCurveArray();
            foreach (var polyline in polygon.Polylines)
            {
                for (int i = 0; i < polyline.Count; i++)
                {
                    var second = i + 1;
                    // Wrapping to index 0 closes the polyline; four vertices give the edges 0-1,
                    // 1-2, 2-3 and 3-0.
                    if (second == polyline.Count) second = 0;
                    Line lineBottom = Line.CreateBound(GetXYZ(polyline[i]), GetXYZ(polyline[second]));
                    curveArray.Append(lineBottom);
                }
            }
            return curveArray;
        }

        private CurveLoop GetCurveLoopFromPolygon(Polygon polygon)
        {
            IList<Curve> curves = new List<Curve>();
            foreach (var polyline in polygon.Polylines)
            {
                for (int i = 0; i < polyline.Count; i++)
                {
                    var second = i + 1;
                    if (second == polyline.Count) second = 0;
                    Line lineBottom = Line.CreateBound(GetXYZ(polyline[i]), GetXYZ(polyline[second]));
                    curves.Add(lineBottom);
                }
            }
            return CurveLoop.Create(curves);
        }

        /// <summary>
        /// Same edges as GetCurvesFromPolygon, but kept as one CurveArray per polyline, which is
        /// the profile form that NewExtrusion and the plane lookup need.
        /// </summary>
        private CurveArrArray GetCurvesArrayFromPolygon(Polygon polygon, Autodesk.Revit.Creation.Application creapp)
        {
            CurveArrArray curvesArray = new CurveArrArray();
            foreach (var polyline in polygon.Polylines)
            {
                CurveArray curveArray = creapp.NewCurveArray();
                for (int i = 0; i < polyline.Count; i++)
                {
                    var second = i + 1;
                    if (second == polyline.Count) second = 0;
                    Line lineBottom = Line.CreateBound(GetXYZ(polyline[i]), GetXYZ(polyline[second]));
                    curveArray.Append(lineBottom);
                }
                curvesArray.Append(curveArray);
            }

            return curvesArray;
        }

        /// <summary>
        /// The model stores coordinates in meters, while Revit's internal length unit is feet; this
        /// converts Revit coordinates to meters through Utils.
        /// </summary>
        private Point GetPoint(XYZ xyz)
        {
            return new Point
            {
                X = Utils.ToMeters(xyz.X),
                Y = Utils.ToMeters(xyz.Y),
                Z = Utils.ToMeters(xyz.Z)
            };
        }
        /// <summary>
        /// Converts model meters back to Revit feet, the reverse of GetPoint.
        /// </summary>
        private XYZ GetXYZ(Point point)
        {
            return new XYZ(
                Utils.ToFeet(point.X),
                Utils.ToFeet(point.Y),
                Utils.ToFeet(point.Z)
                );
        }

        /// <summary>
        /// Returns an empty string when no definition has this id.
        /// </summary>
        private string GetAnchorNameById(int sadwichId)
        {
            var sandwichDef = etics.SandwichDefinitions.Where(x => x.Id == sadwichId).FirstOrDefault();
            if (sandwichDef != null)
                return sandwichDef.AnchorName;
            return String.Empty;
        }

        /// <summary>
        /// Label format for anchor polygons: {0} is the anchor density and {1} the anchor name. Any
        /// language without its own case gets the English text.
        /// </summary>
        protected string GetAnchorText()
        {
            switch (App.Lang)
            {
                case "cs":
                    return "{0} ks/m²\n{1}";
                case "de":
                    return "{0} stk/m²\n{1}";
                case "es":
                    return "{0} pzas/m²\n{1}";
                default:
                    return "{0} pcs./m²\n{1}";
            }
        }

        /// <summary>
        /// The returned names must match the parameter names in the template family for the current
        /// language; a name that does not match gives no parameter, and the lookup then fails.
        /// </summary>
        protected string GetAreaParamName()
        {
            switch (App.Lang)
            {
                case "cs":
                    return "Plocha";
                case "de":
                    return "Oberfläche";
                case "es":
                    return "Área";
                default:
                    return "Area";
            }
        }

        protected string GetAnchorPcsParamName()
        {
            switch (App.Lang)
            {
                case "cs":
                    return "Počet hmoždinek na m2";
                case "de":
                    return "Dübel pro m2";
                case "es":
                    return "Número anclajes por m2";
                default:
                    return "Number of anchors per m2";
            }
        }

        protected string GetAnchorParamName()
        {
            switch (App.Lang)
            {
                case "cs":
                    return "Hmoždinka";
                case "de":
                    return "Dübel";
                case "es":
                    return "Anclaje";
                default:
                    return "Anchor";
            }
        }
    }
}
