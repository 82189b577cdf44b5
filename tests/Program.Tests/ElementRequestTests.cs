using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using Solveria.Addon;
using Solveria.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// The connector core's element requests to the add-in, started as Revit starts it (App.OnStartup, then the document
    /// opened), on the Revit stand-in: a 6 m wall along X (250 mm wide) with a 900 x 2100 door at 1.5 m. Lengths in metres.
    /// </summary>
    [Collection("MelroBex core")]
    public class ElementRequestTests : IDisposable
    {
        const double Ft = 0.3048;
        readonly Application app = new Application();
        readonly UIApplication uiApp;
        readonly UIControlledApplication uiControlled;
        readonly App addIn = new App();
        readonly Document doc;
        readonly Level level;
        readonly Wall wall;
        readonly FamilyInstance door;
        /// <summary>
        /// Each entry is one open ProgressForm as "title: label text", captured whenever the door
        /// family's name is read.
        /// </summary>
        readonly List<string> seen = new List<string>();

        public ElementRequestTests()
        {
            uiApp = new UIApplication(app);
            uiControlled = new UIControlledApplication(app, new AddInId(Guid.NewGuid()));
            doc = app.NewProjectDocument("");
            level = Level.Create(doc, 0);
            // The wall is 3 m high, with its type width of 0.25 m converted to feet.
            wall = Wall.Create(doc, Line.CreateBound(M(0, 0, 0), M(6, 0, 0)), new WallType(doc, "Wall 250", 0.25 / Ft).Id, level.Id, 3 / Ft, 0, false, false);
            // The callback reads the progress forms open at the moment the name is read, which
            // gives ReadingAllElementsShowsItsProgressInTheFormAndClosesIt its snapshots.
            var family = new WatchedFamily(doc, () => seen.AddRange(System.Windows.Forms.Application.OpenForms.OfType<ProgressForm>().Select(f => f.Text + ": " + f.Controls.OfType<System.Windows.Forms.Label>().Single().Text)));
            door = doc.Create.NewFamilyInstance(M(1.5, 0, 0), new FamilySymbol(family, "Door 900", 0.9 / Ft, 2.1 / Ft), wall, level, StructuralType.NonStructural);
        }

        // A family whose name, read for a door's attributes, records what the progress form shows meanwhile.
        class WatchedFamily : Family
        {
            readonly Action watch;
            public WatchedFamily(Document doc, Action watch) : base(doc, "Door", BuiltInCategory.OST_Doors) { this.watch = watch; }
            public override string Name { get { watch?.Invoke(); return base.Name; } set { base.Name = value; } }
        }

        public void Dispose()
        {
            addIn.OnShutdown(uiControlled);
        }

        [Fact]
        public void TheCoreListsReadsAndDeletesTheAddInsElements()
        {
            var opening = doc.Create.NewOpening(wall, M(3.5, 0, 1), M(4.5, 0, 2));
            // This is a 6 x 4 m slab of 0.2 + 0.05 m layers: top 24 m², volume 24 x 0.25 = 6,
            // perimeter 20, and layer volumes 24 x 0.2 = 4.8 and 24 x 0.05 = 1.2.
            var floor = Floor.Create(doc, new List<CurveLoop> { Loop(0, 0, 6, 4) }, new FloorType(doc, "Slab", Layers(0.2, 0.05)).Id, level.Id);
            var footprint = new CurveArray();
            Loop(0, 0, 6, 4).ToList().ForEach(footprint.Append);
            // The roof sits on a level at 3 m with 0.2 + 0.1 m layers over the same 24 m²
            // footprint: volume 7.2, and layer volumes 4.8 and 2.4.
            var roof = doc.Create.NewFootPrintRoof(footprint, Level.Create(doc, 3 / Ft), new RoofType(doc, "Roof", Layers(0.2, 0.1)), out ModelCurveArray mapping);
            var group = doc.Create.NewGroup(new List<ElementId> { roof.Id });
            // The group and the demolished phase id 77 are expected back as groupId,
            // renovationStatus "Demolished" and renovationFilterId "77" in the roof's header.
            roof.DemolishedPhaseId = new ElementId(77);
            Start();

            Assert.Equal(new[] { door.Id.ToString() }, Get("/doors").Values<string>());
            Assert.Equal(new[] { floor.Id.ToString() }, Get("/slabs").Values<string>());
            Assert.Equal(new[] { roof.Id.ToString() }, Get("/roofs").Values<string>());
            Assert.Equal(new[] { opening.Id.ToString() }, Get("/openings").Values<string>());

            JToken info = Get("/doors/" + door.Id);
            Assert.Equal(level.Id.IntegerValue, (int)info["header"]["floorIndex"]);
            Assert.Equal(wall.Id.ToString(), (string)info["attributes"]["parentId"]);
            // Width 0.9 and height 2.1 come from the symbol, objectLocation 1.5 is the insertion
            // point along the wall, and directionY is 1 before any flip.
            AssertNear(new[] { 0.9, 2.1, 1.5, 1 }, info["attributes"]["width"], info["attributes"]["height"], info["placement"]["objectLocation"], info["placement"]["directionY"]);
            // The door's geometry is one prism, so it has six faces: bottom, top and four sides.
            Assert.Equal(6, info["geometry"]["shapes"][0]["faces"].Count());

            info = Get("/slabs/" + floor.Id + "?details=Quantities")["quantities"];
            AssertNear(new[] { 24, 6, 20, 4.8, 1.2 }, info["topSurface"]["net"], info["volume"]["net"], info["perimeter"], info["compositeQuantities"][0]["volume"], info["compositeQuantities"][1]["volume"]);

            info = Get("/roofs/" + roof.Id + "?details=Quantities");
            Assert.Equal(new[] { group.Id.ToString(), "Demolished", "77" }, new[] { "groupId", "renovationStatus", "renovationFilterId" }.Select(k => (string)info["header"][k]));
            AssertNear(new[] { 24, 7.2, 4.8, 2.4 }, info["quantities"]["topSurface"]["net"], info["quantities"]["volume"]["net"], info["quantities"]["compositeQuantities"][0]["volume"], info["quantities"]["compositeQuantities"][1]["volume"]);

            info = Get("/openings/" + opening.Id + "?details=Attributes,Placement");
            // The opening spans x 3.5 to 4.5 and z 1 to 2. This gives width 1, height 1,
            // objectLocation 4 (the midpoint of 3.5 and 4.5) and lower 1 (its bottom height).
            AssertNear(new double[] { 1, 1, 4, 1 }, info["attributes"]["width"], info["attributes"]["height"], info["placement"]["objectLocation"], info["placement"]["lower"]);

            // An id with no element answers NotFound, not an error body.
            Assert.Equal(HttpStatusCode.NotFound, MelroBex.SolveriaCommon.Request("GET", "/doors/999").Status);
            Assert.Equal(HttpStatusCode.OK, MelroBex.SolveriaCommon.Request("DELETE", "/doors/" + door.Id).Status);
            Assert.Equal(HttpStatusCode.OK, MelroBex.SolveriaCommon.Request("DELETE", "/openings/" + opening.Id).Status);
            // A successful DELETE removes the elements from the document itself.
            Assert.Null(doc.GetElement(door.Id));
            Assert.Null(doc.GetElement(opening.Id));
        }

        [Fact]
        public void AFreeStandingDoorHasItsOwnWidthAndHeight()
        {
            // This door has no host wall, so width and height can only come from its symbol: 0.9
            // and 2.1.
            var free = doc.Create.NewFamilyInstance(M(3, 3, 0), door.Symbol, level, StructuralType.NonStructural);
            Start();

            JToken attributes = Get("/doors/" + free.Id + "?details=Attributes")["attributes"];

            AssertNear(new[] { 0.9, 2.1 }, attributes["width"], attributes["height"]);
        }

        [Fact]
        public void ReadingAllElementsShowsItsProgressInTheFormAndClosesIt()
        {
            doc.Create.NewFamilyInstance(M(4, 0, 0), door.Symbol, wall, level, StructuralType.NonStructural);
            Start();

            Get("/elements?details=Attributes");

            // With two doors, the form reads 0% before the first (0 of 2) and 50% before the
            // second (1 of 2). Exactly two entries mean the family name is read once per door
            // while the form is open. The form is closed once the request returns.
            Assert.Equal(new[] { "Reading elements: Reading doors 0%", "Reading elements: Reading doors 50%" }, seen);
            Assert.Empty(System.Windows.Forms.Application.OpenForms.OfType<ProgressForm>());
        }

        [Fact]
        public void HolesOfAFaceAreKeptWithItsOutlineAndLeftOutOfTheNetArea()
        {
            // The 2 x 1 m hole at x 1–3, y 1–2 goes through the slab, so it appears on both the
            // bottom and top faces.
            var floor = Floor.Create(doc, new List<CurveLoop> { Loop(0, 0, 6, 4), Loop(1, 1, 3, 2) }, new FloorType(doc, "Slab", Layers(0.25)).Id, level.Id);
            Start();

            JToken info = Get("/slabs/" + floor.Id + "?details=Geometry,Quantities");

            var faces = info["geometry"]["shapes"].Single()["faces"];
            // Faces come in prism order, bottom then top then the four sides, so only the first
            // two carry a hole.
            Assert.Equal(new[] { 1, 1, 0, 0, 0, 0 }, faces.Select(f => f["holes"].Count()));
            JToken top = faces[1];
            Assert.Equal(1, (double)top["normal"]["z"]);
            AssertNear(new double[] { 0, 6, 1, 3 }, new[] { top["outline"], top["holes"][0] }.SelectMany(path => new[] { path.Min(p => (double)p["x"]), path.Max(p => (double)p["x"]) }).Select(x => new JValue(x)).ToArray());
            // Net is 24 − 2 = 22 m² and gross is the full 24. The top face and its hole both lie
            // at z 0, the level's height.
            AssertNear(new double[] { 22, 24, 0, 0 }, info["quantities"]["topSurface"]["net"], info["quantities"]["topSurface"]["gross"], top["outline"][0]["z"], top["holes"][0][0]["z"]);
        }

        [Fact]
        public void InsertsOfAFlippedHostKeepTheirPlaceAndDirection()
        {
            var opening = doc.Create.NewOpening(wall, M(3.5, 0, 1), M(4.5, 0, 2));
            Start();
            JToken before = Get("/openings/" + opening.Id + "?details=Placement")["placement"];

            wall.Flip();

            JToken after = Get("/openings/" + opening.Id + "?details=Placement")["placement"], doorAfter = Get("/doors/" + door.Id + "?details=Attributes,Placement");
            // Flipping the wall leaves the opening with directionX 0, directionY 1 and location 4,
            // the same as before the flip.
            AssertNear(new double[] { 0, 1, 4 }, after["directionX"], after["directionY"], after["objectLocation"]);
            Assert.Equal(before.ToString(), after.ToString());
            // The door's directionY turns to −1 after the flip, while its location 1.5 and width
            // 0.9 stay.
            AssertNear(new[] { -1, 1.5, 0.9 }, doorAfter["placement"]["directionY"], doorAfter["placement"]["objectLocation"], doorAfter["attributes"]["width"]);
        }

        [Fact]
        public void LayersOfOneMaterialAreCountedOnce()
        {
            var concrete = Material.Create(doc, "Concrete");
            // Both layers share one material, so their 0.1 + 0.1 m are summed into a single
            // composite entry: 24 x 0.2 = 4.8.
            var layers = CompoundStructure.CreateSimpleCompoundStructure(new[] { 0.1, 0.1 }.Select(w => new CompoundStructureLayer(w / Ft, MaterialFunctionAssignment.Structure, concrete)).ToList());
            var floor = Floor.Create(doc, new List<CurveLoop> { Loop(0, 0, 6, 4) }, new FloorType(doc, "Slab", layers).Id, level.Id);
            var footprint = new CurveArray();
            Loop(0, 0, 6, 4).ToList().ForEach(footprint.Append);
            var roof = doc.Create.NewFootPrintRoof(footprint, level, new RoofType(doc, "Roof", layers), out ModelCurveArray mapping);
            Start();

            AssertNear(new[] { 4.8 }, Get("/slabs/" + floor.Id + "?details=Quantities")["quantities"]["compositeQuantities"].Select(q => q["volume"]).ToArray());
            AssertNear(new[] { 4.8 }, Get("/roofs/" + roof.Id + "?details=Quantities")["quantities"]["compositeQuantities"].Select(q => q["volume"]).ToArray());
        }

        [Fact]
        public void AnOpeningInAFloorIsReadFromItself()
        {
            var floor = Floor.Create(doc, new List<CurveLoop> { Loop(0, 0, 6, 4) }, new FloorType(doc, "Slab", Layers(0.2)).Id, level.Id);
            var profile = new CurveArray();
            Loop(1, 1, 2, 2).ToList().ForEach(profile.Append);
            var opening = doc.Create.NewOpening(floor, profile, true);
            // User data is read from a string parameter holding JSON under
            // UserDataStorage.ParameterName.
            opening.AddParameter(UserDataStorage.ParameterName, StorageType.String).Set("{\"guid\":\"opening-1\"}");
            Start();

            JToken info = Get("/openings/" + opening.Id + "?details=Attributes,UserData");

            // An opening cut in a floor names the floor as its parent.
            Assert.Equal(new[] { floor.Id.ToString(), "opening-1" }, new[] { (string)info["attributes"]["parentId"], (string)info["userData"]["guid"] });
        }

        [Fact]
        public void ParametersAreReadByTheirStorageType()
        {
            door.AddParameter("Mark", StorageType.String).Set("D7");
            door.AddParameter("Leaves", StorageType.Integer).Set(2);
            door.AddParameter("Factor", StorageType.Double).Set(1.5);
            door.AddParameter("Phase", StorageType.ElementId).Set(level.Id);
            door.AddParameter("Nothing", StorageType.None);
            Start();

            var parameters = Get("/doors/" + door.Id + "?details=Attributes")["attributes"]["objectParameters"].ToDictionary(p => (string)p["name"]);

            // String and ElementId parameters are typed "String", Integer and Double ones
            // "Numeric". The ElementId value is the id as text.
            Assert.Equal(new[] { "String D7", "Numeric 2", "Numeric 1.5", "String " + level.Id }, new[] { "Mark", "Leaves", "Factor", "Phase" }.Select(n => parameters[n]["type"] + " " + (string)parameters[n]["value"]));
            // The built-in door height is reported under DOOR_HEIGHT, converted to metres: 2.1.
            AssertNear(new[] { 2.1 }, parameters["DOOR_HEIGHT"]["value"]);
            // A parameter with StorageType.None is left out of objectParameters.
            Assert.False(parameters.ContainsKey("Nothing"));
        }

        [Fact]
        public void TheUniqueGuidOfTheUserDataIsSetOnlyWhereItLacks()
        {
            door.AddParameter(UserDataStorage.ParameterName, StorageType.String).Set("{\"guid\":\"door-1\",\"a\":1}");
            var other = doc.Create.NewFamilyInstance(M(4, 0, 0), door.Symbol, wall, level, StructuralType.NonStructural);
            Start();

            JToken first = Get("/doors/" + door.Id + "?details=UserData")["userData"], second = Get("/doors/" + door.Id + "?details=UserData")["userData"];
            JToken created = Get("/doors/" + other.Id + "?details=UserData")["userData"];

            // The stored JSON, with its guid and extra key, is returned unchanged, and a second
            // read gives the same result.
            Assert.Equal("{\"guid\":\"door-1\",\"a\":1}", first.ToString(Newtonsoft.Json.Formatting.None));
            Assert.Equal(first.ToString(), second.ToString());
            // The door without user data gets a freshly generated GUID.
            Assert.True(Guid.TryParse((string)created["guid"], out Guid guid));
        }

        void Start()
        {
            // The document is saved before OnStartup and then opened, following the order Revit
            // uses.
            doc.SaveAs("requests.rvt");
            addIn.OnStartup(uiControlled);
            uiApp.OpenAndActivateDocument("requests.rvt");
        }

        static JToken Get(string path)
        {
            var (status, body) = MelroBex.SolveriaCommon.Request("GET", path);
            // A status other than OK fails the test with the response body in the message.
            Assert.True(status == HttpStatusCode.OK, status + ": " + body);
            return JToken.Parse(body);
        }

        static void AssertNear(double[] expected, params JToken[] actual)
        {
            // Both sides are rounded to six decimals, which absorbs the error from converting
            // between feet and metres.
            Assert.Equal(expected, actual.Select(v => Math.Round((double)v, 6)));
        }

        CompoundStructure Layers(params double[] widths)
        {
            // Each layer gets its own material named "M" plus its width, so layers of different
            // widths count as separate materials.
            return CompoundStructure.CreateSimpleCompoundStructure(widths.Select(w => new CompoundStructureLayer(w / Ft, MaterialFunctionAssignment.Structure, Material.Create(doc, "M" + w))).ToList());
        }

        static CurveLoop Loop(double x0, double y0, double x1, double y1)
        {
            // A counterclockwise rectangle at z 0, from (x0, y0) to (x1, y1) in metres.
            var p = new[] { M(x0, y0, 0), M(x1, y0, 0), M(x1, y1, 0), M(x0, y1, 0) };
            return CurveLoop.Create(p.Select((q, i) => (Curve)Line.CreateBound(q, p[(i + 1) % 4])).ToList());
        }

        static XYZ M(double x, double y, double z)
        {
            // For example, 6 m becomes 6 / 0.3048 ≈ 19.685 ft.
            return new XYZ(x / Ft, y / Ft, z / Ft);
        }
    }
}
