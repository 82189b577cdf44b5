/*
 * Tests the torderel anchoring code on a small Revit model built by Model. BuildingGeometry is
 * filled in order, sandwich definitions first and then the faces of the chosen walls, and its XML
 * is what AnchorCalculationViewModel.ComputeAnchors takes and returns, with results read back
 * through SetDataFromXmlString. Other tests cover XML exchange through strings and files,
 * sketching faces as grouped model lines, the calculation's lists and report, result codes, how
 * sandwich JSON fields are parsed, and the Nrk rule applied through the view models from
 * AnchorCommand.GetSandwiches.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Newtonsoft.Json.Linq;
using Solveria.Common.UserData;
using torderel;
using torderel.Model;
using torderel.Model.Entity;
using torderel.Model.Revit;
using torderel.ViewModel;
using Xunit;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace Program.Tests
{
    public class TorderelTests
    {
        /// <summary>
        /// Mixes numbers with numeric strings (rjoint "0.4", system_class "2"); the two anchors'
        /// inSituForce values 0.6 and 0.9 are the caps the Nrk test expects, and the top-level
        /// anchor field selects Anchor A.
        /// </summary>
        const string SandwichJson = "{\"name\":\"EPS 160\",\"anchor\":\"Anchor A\",\"insulation_type\":\"EPS\",\"usage_category\":\"A\",\"montage\":\"flush\","
            + "\"rpanel\":0.5,\"rjoint\":\"0.4\",\"in_situ_force\":0.6,\"system_class\":\"2\",\"density\":15,\"schema\":\"T\","
            + "\"anchors\":[{\"name\":\"Anchor A\",\"montage\":\"flush\",\"rpanel\":0.5,\"rjoint\":0.4,\"inSituForce\":0.6,\"schema\":0},"
            + "{\"name\":\"Anchor B\",\"rpanel\":0.5,\"rjoint\":0.4,\"inSituForce\":0.9,\"schema\":1}]}";

        /// <summary>
        /// Metres to feet, since the document's lengths are in feet.
        /// </summary>
        static double Ft(double meters) => meters / 0.3048;

        /// <summary>
        /// A 6 m long, 3 m high wall with a 1.2 x 1.5 m window whose type carries the sandwich JSON, and a 4 m wall of
        /// another type joined in line at its end.
        /// </summary>
        class Model
        {
            public readonly Application App = new Application();
            public readonly Document Doc;
            public readonly WallType Type;
            public readonly Wall Wall, Neighbour;

            /// <summary>
            /// typeJson is stored on the wall type, while TypeJson always parses SandwichJson, so
            /// tests that build the model from other JSON pass the matching dictionary to Faces
            /// themselves.
            /// </summary>
            public Model(string typeJson = SandwichJson)
            {
                Doc = App.NewProjectDocument("");
                var level = Level.Create(Doc, 0);
                Type = new WallType(Doc, "ETICS", Ft(0.2));
                Type.AddParameter("SolveriaUserData", StorageType.String).Set(typeJson);
                var other = new WallType(Doc, "Plain", Ft(0.2));
                Wall = Wall.Create(Doc, Line.CreateBound(new XYZ(0, 0, 0), new XYZ(Ft(6), 0, 0)), Type.Id, level.Id, Ft(3), 0, false, false);
                // Starts where Wall ends, at x 6, and runs to x 10 with a plain type that carries
                // no JSON.
                Neighbour = Wall.Create(Doc, Line.CreateBound(new XYZ(Ft(6), 0, 0), new XYZ(Ft(10), 0, 0)), other.Id, level.Id, Ft(3), 0, false, false);
                var symbol = new FamilySymbol(new Family(Doc, "Window", BuiltInCategory.OST_Windows), "1200x1500", Ft(1.2), Ft(1.5));
                // Window centred at x 3 with its sill at 0.9 m, so its hole spans x 2.4 to 3.6 and
                // z 0.9 to 2.4.
                Doc.Create.NewFamilyInstance(new XYZ(Ft(3), 0, Ft(0.9)), symbol, Wall, level, StructuralType.NonStructural);
            }

            public Dictionary<ElementId, JObject> TypeJson() => new Dictionary<ElementId, JObject> { { Type.Id, JObject.Parse(SandwichJson) } };

            /// <summary>
            /// Definitions are loaded before faces because each polygon carries its type's id as
            /// SandwichDefinitionId; only Wall is passed, yet its joined neighbour is expected as a
            /// second polygon.
            /// </summary>
            public BuildingGeometry Faces(Dictionary<ElementId, JObject> types = null)
            {
                var geometry = new BuildingGeometry(Doc, App);
                geometry.LoadSandwichDefinitions(types ?? TypeJson());
                geometry.LoadFaces(new Element[] { Wall });
                return geometry;
            }
        }

        class Calculation : AnchorCalculationViewModel
        {
            /// <summary>
            /// Exposes CheckResult so the theory can feed it result codes directly.
            /// </summary>
            public void Check(int result) => CheckResult(result);
        }

        /// <summary>
        /// Equal to six decimal places.
        /// </summary>
        static void AssertClose(double expected, double actual) => Assert.Equal(expected, actual, 6);

        // The wall's exterior face with the window as a hole, the joined neighbour's face as its own outline.
        [Fact]
        public void LoadFaces_ReadsWallWithWindowHoleAndJoinedNeighbour()
        {
            var model = new Model();
            var polygons = model.Faces().AnchorData.Geometry.Polygons;

            Assert.Equal(2, polygons.Count);
            Assert.All(polygons, p => Assert.Equal(model.Type.Id.IntegerValue, p.SandwichDefinitionId));
            Assert.Equal(new[] { typeof(Outline), typeof(Hole) }, polygons[0].Polylines.Select(p => p.GetType()));
            // The exterior normal is +Y only, and the face lies at y 0.1, half the 0.2 m width off
            // the wall's line.
            Assert.True(polygons[0].Normal.Y > 0 && polygons[0].Normal.X == 0 && polygons[0].Normal.Z == 0);
            var outline = polygons[0].Polylines[0];
            var hole = polygons[0].Polylines[1];
            Assert.Equal(4, outline.Count);
            AssertClose(6, outline.Max(p => p.X) - outline.Min(p => p.X));
            AssertClose(3, outline.Max(p => p.Z));
            AssertClose(0.1, outline[0].Y);
            AssertClose(2.4, hole.Min(p => p.X));
            AssertClose(3.6, hole.Max(p => p.X));
            AssertClose(0.9, hole.Min(p => p.Z));
            AssertClose(2.4, hole.Max(p => p.Z));
            // The neighbour's polygon has one outline and no hole, spanning x 6 to 10.
            var neighbour = Assert.IsType<Outline>(Assert.Single(polygons[1].Polylines));
            AssertClose(6, neighbour.Min(p => p.X));
            AssertClose(10, neighbour.Max(p => p.X));
        }

        // Geometry as XML string and file, read back with outlines and holes kept; a missing file is an error.
        [Fact]
        public void XmlExchange_RoundTripsThroughStringAndFile()
        {
            var geometry = new Model().Faces();
            // The third value comes back from the file as TerrainDistance.
            geometry.SetConditions(1, 2, 12.5);
            var copy = new BuildingGeometry(null, null);
            copy.SetDataFromXmlString(geometry.GetXmlString());

            Assert.Equal(WriteToXml.SerializeToString(geometry.AnchorData.Geometry), WriteToXml.SerializeToString(copy.AnchorData.Geometry));
            Assert.Equal(new[] { typeof(Outline), typeof(Hole) }, copy.AnchorData.Geometry.Polygons[0].Polylines.Select(p => p.GetType()));
            // Only the geometry is taken from a string; the conditions stay as they were.
            Assert.Equal(0, copy.AnchorData.WindCategory);

            // WriteXmlFile takes no path, so the file is read back from this fixed location and
            // removed in finally even if an assertion fails.
            const string file = "C:\\Users\\user\\Documents\\hmozdinky.xml";
            try
            {
                geometry.WriteXmlFile();
                var loaded = new BuildingGeometry(null, null);
                loaded.LoadFromXmlFile(file);
                Assert.Equal(geometry.GetXmlString(), loaded.GetXmlString());
                Assert.Equal(12.5, loaded.AnchorData.TerrainDistance);
            }
            finally
            {
                File.Delete(file);
            }
            string missing = Path.Combine(Path.GetTempPath(), "torderel-missing.xml");
            // A missing file raises a plain Exception whose message holds the path.
            var error = Assert.Throws<Exception>(() => new BuildingGeometry(null, null).LoadFromXmlFile(missing));
            Assert.Contains(missing, error.Message);
        }

        // Each polygon becomes one group of coloured model lines, one line per edge.
        [Fact]
        public void SketchWallFace_DrawsOneGroupPerPolygon()
        {
            var model = new Model();
            model.Faces().SketchWallFace();

            var groups = new FilteredElementCollector(model.Doc).OfClass(typeof(Group)).Cast<Group>().ToList();
            // Eight lines for the wall (four outline edges and four hole edges) and four for the
            // neighbour.
            Assert.Equal(new[] { 8, 4 }, groups.Select(g => g.GetMemberIds().Count));
            var colours = groups.Select(g => model.Doc.ActiveView.GetElementOverrides(g.GetMemberIds()[0]).ProjectionLineColor).ToList();
            // Each group's lines get their own colour: red 255 and green 0 for the first group,
            // red 230 and green 25 for the second.
            Assert.Equal(new byte[] { 255, 230 }, colours.Select(c => c.Red));
            Assert.Equal(new byte[] { 0, 25 }, colours.Select(c => c.Green));
            Assert.All(groups.SelectMany(g => g.GetMemberIds()), id => Assert.IsType<ModelCurve>(model.Doc.GetElement(id)));
        }

        // The library's lists, and a computation whose results are read back into the geometry.
        [Fact]
        public void Lists_AndComputeAnchors_ReadBackLoadsAndDensities()
        {
            var calculation = new AnchorCalculationViewModel();
            Assert.Equal(new[] { "I", "II", "III", "IV", "V" }, calculation.GetWinds());
            // The Czech region has no terrain category 0.
            Assert.Equal(new[] { "I", "II", "III", "IV" }, calculation.GetTerrains());
            Assert.False(string.IsNullOrEmpty(calculation.GetTerrainDescription(3)));
            var cities = calculation.GetCities();
            // Looks the city up by its index in GetCities; Praha is expected in wind area 2.
            Assert.Equal(2, calculation.GetWindArea(cities.IndexOf("Praha")));

            var model = new Model();
            var geometry = model.Faces();
            geometry.SetConditions(1, 1, 12.5);
            // The returned XML goes back into the same geometry, which gives every polygon a
            // positive wind load, a larger push load and a positive anchor density.
            geometry.SetDataFromXmlString(calculation.ComputeAnchors(geometry.GetXmlString(), "CSN"));

            var polygons = geometry.AnchorData.Geometry.Polygons;
            Assert.All(polygons, p => Assert.True(p.WindLoad > 0 && p.WindLoadPush > p.WindLoad));
            Assert.All(polygons, p => Assert.True(p.AnchorDensity > 0));
        }

        // With the report on, the computation writes a report into the reports folder and opens it.
        [Fact]
        public void GenerateReport_WritesReportAndOpensIt()
        {
            string reports = AnchorSettings.Instance.ReportsDir;
            // Snapshot of existing files, so the new report is found as the only difference
            // afterwards.
            var before = Directory.Exists(reports) ? Directory.GetFiles(reports) : new string[0];
            var geometry = new Model().Faces();
            geometry.SetConditions(1, 1, 12.5);

            // The exception is recorded rather than thrown, so the file checks still run when
            // opening the report fails.
            var error = Record.Exception(() => new AnchorCalculationViewModel().GenerateReport(geometry.GetXmlString(), "CSN EN"));

            string report = Assert.Single(Directory.GetFiles(reports).Except(before));
            Assert.Contains("CSN EN", File.ReadAllText(report));
            // Mono does not hand documents to a desktop opener, and the message box showing that is WPF, which
            // does not load under Mono; on Windows the report opens and nothing is thrown.
            if (error != null) Assert.Contains("PresentationFramework", error.ToString());
        }

        [Theory]
        [InlineData(-1, "ERR_EMPTY_INPUT_GEOMETRY")]
        [InlineData(-3, "ERR_INVALID_WIND_CAT_TYPE")]
        [InlineData(-6, "ERR_INVALID_TERRAIN_TYPE")]
        [InlineData(-7, "ERR_INVALID_IN_SITU_FORCE")]
        [InlineData(-8, "ERR_INVALID_SANDWICH_DEF_ID")]
        [InlineData(-10, "ERR_WIND_CAT_5")]
        [InlineData(-11, "Není možno stanovit počet kotev zjednodušeným výpočetem, protože budova je vyšší než 38 m.")]
        [InlineData(-25, "Kotvení nelze navrhnout: potřebný počet hmoždinek je příliš vysoký.")]
        [InlineData(-33, "ERR_INSUFFICIENT_OUTPUT_BUFFER_LENGTH")]
        [InlineData(-34, "ERR_INSUFFICIENT_OUTPUT_REPORT_BUFFER_LENGTH")]
        [InlineData(-40, "Pro zvolenou hmoždinku nelze kotvení vygenerovat.")]
        [InlineData(-99, "ERROR")]
        public void CheckResult_GivesEachCodesMessage(int code, string message)
        {
            var calculation = new Calculation();
            // Result 0 must pass without throwing before each failure code is checked.
            calculation.Check(0);
            Assert.Equal(message, Assert.Throws<Exception>(() => calculation.Check(code)).Message);
        }

        // A city in wind area V gives the dialog's index 4, for which no anchoring can be computed.
        [Fact]
        public void WindAreaV_CityLeadsToRefusedComputation()
        {
            var calculation = new AnchorCalculationViewModel();
            // The dialog's wind index is the city's wind area minus 1.
            int windIndex = calculation.GetWindArea(calculation.GetCities().IndexOf("Sněžka")) - 1;
            Assert.Equal(4, windIndex);
            var geometry = new Model().Faces();
            // Terrain 0 and distance 10; the refusal comes from the wind index alone.
            geometry.SetConditions(windIndex, 0, 10);
            Assert.Equal("ERR_WIND_CAT_5", Assert.Throws<Exception>(() => calculation.ComputeAnchors(geometry.GetXmlString(), "EN")).Message);
        }

        [Theory]
        [InlineData("{\"name\":\"no anchor\"}")]
        [InlineData("{\"name\":\"empty anchor\",\"anchor\":\"\"}")]
        public void SandwichJsonWithoutAnchor_LeavesTheWallAWindLoadZone(string json)
        {
            // With no anchor, or an empty one, no sandwich definition is made, every polygon keeps
            // definition id 0, and GetSandwiches finds nothing.
            var model = new Model(json);
            var geometry = model.Faces(new Dictionary<ElementId, JObject> { { model.Type.Id, JObject.Parse(json) } });

            Assert.Empty(geometry.AnchorData.SandwichDefinitions);
            Assert.All(geometry.AnchorData.Geometry.Polygons, p => Assert.Equal(0, p.SandwichDefinitionId));
            Assert.Empty(AnchorCommand.GetSandwiches(model.Doc, new Element[] { model.Wall }));
        }

        [Theory]
        [InlineData(",\"schema\":\"T\",\"system_class\":\"2\"", 0, 2)]
        [InlineData(",\"schema\":\"W\",\"system_class\":3", 1, 3)]
        [InlineData(",\"schema\":\"P\",\"system_class\":\"II\"", 2, 0)]
        [InlineData(",\"schema\":\"x\",\"system_class\":\"2.5\"", 2, 0)]
        [InlineData("", 0, 0)]
        public void SandwichJson_SchemaLettersAndSystemClass(string fields, int schema, int systemClass)
        {
            var model = new Model();
            var json = JObject.Parse("{\"anchor\":\"Anchor A\",\"rjoint\":\"0.4\"" + fields + "}");
            // Schema letters T, W and P give 0, 1 and 2, and any other letter gives 2 as well; a
            // missing schema gives 0. system_class is read from an integer or an integer string,
            // and "II", "2.5" or no value give 0.
            var definition = Assert.Single(model.Faces(new Dictionary<ElementId, JObject> { { model.Type.Id, json } }).AnchorData.SandwichDefinitions);

            Assert.Equal(schema, definition.AnchorSchema);
            Assert.Equal(systemClass, definition.SystemKlasse);
            // The definition's name is the wall type's id, and rjoint given as the string "0.4"
            // reads as 0.4.
            Assert.Equal(model.Type.Id.ToString(), definition.Name);
            Assert.Equal(0.4, definition.Rjoint);
        }

        // Nrk is NrkUser when 0 < NrkUser < InSituForce, else InSituForce; it is what the computation gets.
        [Fact]
        public void NrkRule_UserValueBelowInSituForceReachesTheComputation()
        {
            var model = new Model();
            // Both walls are passed, but only Wall's type carries JSON, so a single sandwich
            // results, with its anchors in the JSON's order.
            ObservableCollection<SandwichAnchorViewModel> sandwiches = AnchorCommand.GetSandwiches(model.Doc, new Element[] { model.Wall, model.Neighbour });
            var sandwich = Assert.Single(sandwiches);
            Assert.Equal(new[] { "Anchor A", "Anchor B" }, sandwich.Anchors.Select(a => a.Name));
            Anchor anchor = sandwich.SelectedAnchor;
            Assert.Equal(0.6, anchor.Nrk);

            var nrks = new List<double>();
            foreach (double user in new[] { 0.4, 0.5, 0.8, 0, -0.2 })
            {
                sandwich.NrkUser = user;
                nrks.Add(anchor.Nrk);
            }
            // Against Anchor A's cap of 0.6: 0.4 and 0.5 are kept, 0.8 is over the cap and 0 and
            // -0.2 are not positive, so those three give 0.6.
            Assert.Equal(new[] { 0.4, 0.5, 0.6, 0.6, 0.6 }, nrks);
            sandwich.NrkUser = 0.3;
            // NrkUser belongs to the sandwich, so 0.3 set beforehand also applies to Anchor B, and
            // 1.2 is then capped at B's 0.9.
            sandwich.SelectedAnchor = sandwich.Anchors[1];
            Assert.Equal(0.3, sandwich.Anchors[1].Nrk);
            sandwich.NrkUser = 1.2;
            Assert.Equal(0.9, sandwich.Anchors[1].Nrk);

            var densities = new List<int>();
            foreach (double user in new[] { 0, 0.3 })
            {
                sandwich.NrkUser = user;
                var geometry = new BuildingGeometry(model.Doc, model.App);
                // The view-model overload takes each definition's Nrk from the selected anchor,
                // here 0.6 for user value 0 and 0.3 for user value 0.3.
                geometry.LoadSandwichDefinitions(sandwiches);
                geometry.LoadFaces(new Element[] { model.Wall });
                Assert.Equal(sandwich.SelectedAnchor.Nrk, geometry.AnchorData.SandwichDefinitions[0].Nrk);
                geometry.SetConditions(1, 1, 12.5);
                geometry.SetDataFromXmlString(new AnchorCalculationViewModel().ComputeAnchors(geometry.GetXmlString(), "EN"));
                densities.Add(geometry.AnchorData.Geometry.Polygons[0].AnchorDensity);
            }
            // The lower Nrk of 0.3 must give a higher anchor density than 0.6.
            Assert.True(densities[1] > densities[0]);
        }
    }
}
