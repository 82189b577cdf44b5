/*
 * Exercises the MelroBex core through its in-process Request entry and a small add-in Handler that
 * supplies door and slab handlers only. The handlers' Get...Info methods fill each info part only
 * when its DetailsType flag is requested, so the JSON answers show which parts the core asked for.
 * The Request helper registers a new Handler before every call, sends a method and path, checks
 * the HTTP status and parses the body as JSON. Door deletions land in the shared static deleted
 * list, which the error tests clear and then expect to stay empty. The remaining tests read
 * ElementAttribute values by reflection and drive SolveriaUserData and its synchronisation info
 * directly.
 */
using MelroBex;
using MelroBex.Handlers;
using MelroBex.Handlers.Element;
using MelroBex.Handlers.Element.Definitions;
using MelroBex.SolveriaGeometry;
using MelroBex.UserData;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using Xunit;

namespace Program.Tests
{
    // The core holds one element handler and one progress window: tests that register them share this collection.
    [CollectionDefinition("MelroBex core", DisableParallelization = true)]
    public class MelroBexCoreCollection { }

    /// <summary>
    /// Every Request call replaces the registered handler, so these tests run one at a time inside
    /// the shared collection.
    /// </summary>
    [Collection("MelroBex core")]
    public class MelroBexTests
    {
        // An add-in's handler with doors and slabs only.
        class Handler : ElementHandler
        {
            /// <summary>
            /// Other element kinds are not overridden here; the error theory's /roofs and /windows
            /// cases depend on what the core answers for them.
            /// </summary>
            public override IDoorHandler GetDoorHandler() { return new Doors(); }
            public override ISlabHandler GetSlabHandler() { return new Slabs(); }
        }

        /// <summary>
        /// Static because each Request builds a new Handler and with it new Doors objects; it is
        /// shared across tests, so any test that checks it must clear it first.
        /// </summary>
        static readonly List<string> deleted = new List<string>();

        class Doors : IDoorHandler
        {
            /// <summary>
            /// Door ids 7 and 8 only; any other id, such as 99, is expected to answer NotFound.
            /// </summary>
            public IEnumerable<string> ListDoors() { return new[] { "7", "8" }; }

            /// <summary>
            /// Fills info in place through ref. The header's floor index is set whatever the flags;
            /// every other part is written only under its own flag, so a part that is not requested
            /// stays unset and must not appear in the JSON.
            /// </summary>
            public void GetDoorInfo(DetailsType details, ref TDoorInfo info)
            {
                info.Header.FloorIndex = 2;
                if (details.HasFlag(DetailsType.Attributes))
                {
                    info.Attributes.Width = 0.9;
                    info.Attributes.Name = "Door " + info.Header.Id;
                    // One string parameter and one integer parameter; the read-back expects the
                    // second to be typed Numeric.
                    info.Attributes.ObjectParameters.AddParameter("Mark", "D1");
                    info.Attributes.ObjectParameters.AddParameter("Leaves", 2);
                }
                if (details.HasFlag(DetailsType.Placement))
                    info.Placement.ObjectLocation = 1.5;
                if (details.HasFlag(DetailsType.Geometry))
                {
                    // One shape with one face: a 2 by 2 square outline in the XZ plane and a 1 by
                    // 1 square hole. Each path is disposed right after it is handed over, and the
                    // test still expects its points in the answer.
                    info.Geometry.OutlineNormal = new Point3D(0, 1, 0);
                    using (Shape3D shape = new Shape3D())
                    {
                        using (Poly3D poly = new Poly3D())
                        {
                            using (Path3D path = Square(2))
                                poly.Outline = path;
                            using (Path3D hole = Square(1))
                                poly.AppendHole(hole);
                            shape.AddFace(poly);
                        }
                        info.Geometry.AddShape(shape);
                    }
                }
                if (details.HasFlag(DetailsType.UserData))
                {
                    // Door 7 starts with user data that already has a guid and a member a; door 8
                    // starts from null. A guid is written only when none is present, so door 7
                    // keeps "kept" and door 8 gets "new".
                    info.UserData.Set(info.Header.Id.ToString() == "7" ? "{\"guid\":\"kept\",\"a\":1}" : null);
                    using (var properties = info.UserData.GetProperties())
                        if (!properties.HasUniquePropertyValue("guid"))
                            properties.SetUniquePropertyValue("guid", "new");
                }
            }

            /// <summary>
            /// Corners (0,0), (1,0), (1,1), (0,1) scaled by size and laid in the XZ plane with y =
            /// 0; for size 2 the third point is (2, 0, 2).
            /// </summary>
            static Path3D Square(double size)
            {
                Path3D path = new Path3D();
                foreach (var p in new[] { (0, 0), (1, 0), (1, 1), (0, 1) })
                    path.Append(new Point3D(p.Item1 * size, 0, p.Item2 * size));
                return path;
            }

            public string SetDoorInfo(DetailsType details, TDoorInfo info) { throw new NotSupportedException(); }
            /// <summary>
            /// Records the ids instead of deleting anything, so a test can tell whether the core
            /// reached the handler at all.
            /// </summary>
            public void DeleteDoors(IEnumerable<string> ids) { deleted.AddRange(ids); }
            /// <summary>
            /// Reports Get only for every element type.
            /// </summary>
            public TElementOperation GetFeatures(TElementType aType) { return TElementOperation.Get; }
        }

        class Slabs : ISlabHandler
        {
            public IEnumerable<string> ListSlabs() { return new[] { "3" }; }

            public void GetSlabInfo(DetailsType details, ref TSlabInfo info)
            {
                // Nothing is filled unless quantities are requested; the placement relation is
                // added only when Quantities and Placement are both asked for.
                if (!details.HasFlag(DetailsType.Quantities))
                    return;
                info.Quantities.Volume.Net = 4.5;
                // One layer of 1.2 volume and 10 surface for material "55", read back as the first
                // composite quantity.
                info.Quantities.CompositeQuantities.AddLayer(new TLayerQuantity { BuildingMaterialId = "55", Volume = 1.2, Surface = 10 });
                if (details.HasFlag(DetailsType.Placement))
                    info.ElementPlacement.AppendRelation(new TRelation { SiblingId = 9, Type = TRelationType.Begin });
            }

            public TElementOperation GetFeatures(TElementType aType) { return TElementOperation.Get; }
        }

        /// <summary>
        /// A new handler is registered before every call, so each request sees the same handler
        /// whichever test ran before. The failure message carries status and body, and the body
        /// must parse as JSON in every case, error answers included.
        /// </summary>
        static JToken Request(string method, string path, HttpStatusCode expected = HttpStatusCode.OK)
        {
            SolveriaCommon.RegisterElementHandler(new Handler());
            var (status, body) = SolveriaCommon.Request(method, path);
            Assert.True(expected == status, status + ": " + body);
            return JToken.Parse(body);
        }

        [Fact]
        public void ElementTypeAttributeGivesNameOperationsAndFeatures()
        {
            // Wall's operations must include both Delete and ESyncPosition, and its feature list
            // is compared in this order.
            ElementAttribute wall = typeof(TElementType).GetField("Wall").GetCustomAttribute<ElementAttribute>();
            Assert.Equal("Wall", wall.Name);
            Assert.True(wall.ElementOperations.HasFlag(TElementOperation.Delete | TElementOperation.ESyncPosition));
            Assert.Equal(new[] { 5, 12, 16, 36, 46, 37, 52 }, wall.Features);
            // Unknown allows only List and carries no feature list at all.
            ElementAttribute unknown = typeof(TElementType).GetField("Unknown").GetCustomAttribute<ElementAttribute>();
            Assert.Equal(TElementOperation.List, unknown.ElementOperations);
            Assert.Null(unknown.Features);
        }

        [Fact]
        public void InfoPartsAndSubObjectsReachTheCoreAndReadBack()
        {
            // Four parts are requested but not Quantities; the header id comes from the path and
            // floor index 2 from the handler.
            JToken door = Request("GET", "/doors/7?details=Attributes,Placement,Geometry,UserData");
            Assert.Equal("7", (string)door["header"]["id"]);
            Assert.Equal(2, (int)door["header"]["floorIndex"]);
            Assert.Equal("Door 7", (string)door["attributes"]["name"]);
            Assert.Equal(0.9, (double)door["attributes"]["width"]);
            Assert.Equal("D1", (string)door["attributes"]["objectParameters"][0]["value"]);
            Assert.Equal("Numeric", (string)door["attributes"]["objectParameters"][1]["type"]);
            Assert.Equal(1.5, (double)door["placement"]["objectLocation"]);
            Assert.Null(door["quantities"]); // not requested, not read
            Assert.Equal(1, (double)door["geometry"]["outlineNormal"]["y"]);
            // First face of the first shape; outline point 2 is corner (1,1) scaled by 2, so its z
            // is 2, and the hole has the four corners of the 1 by 1 square.
            JToken face = door["geometry"]["shapes"][0]["faces"][0];
            Assert.Equal(2, (double)face["outline"][2]["z"]); // the poly kept its paths after they were disposed
            Assert.Equal(4, face["holes"][0].Count());
            Assert.Equal("kept", (string)door["userData"]["guid"]);
            Assert.Equal(1, (int)door["userData"]["a"]);
            // Door 8 starts without user data, so the guid written by the handler is what comes
            // back.
            Assert.Equal("new", (string)Request("GET", "/doors/8?details=UserData")["userData"]["guid"]);

            // No details query: GetSlabInfo writes nothing without Quantities, so these assertions
            // expect the core's default request to include both Quantities and Placement.
            JToken slab = Request("GET", "/slabs/3");
            Assert.Equal(4.5, (double)slab["quantities"]["volume"]["net"]);
            Assert.Equal("55", (string)slab["quantities"]["compositeQuantities"][0]["buildingMaterialId"]);
            // Sibling id 9 is set as a number and read back as a string.
            Assert.Equal("9", (string)slab["placement"]["elementPlacement"][0]["siblingId"]);
        }

        [Theory]
        [InlineData("GET", "/roofs", HttpStatusCode.NotImplemented)] // no handler for the kind
        [InlineData("GET", "/windows", HttpStatusCode.NotFound)]
        [InlineData("GET", "/doors/99", HttpStatusCode.NotFound)]
        [InlineData("DELETE", "/doors/7,99", HttpStatusCode.NotFound)]
        [InlineData("GET", "/doors/7/x", HttpStatusCode.BadRequest)]
        [InlineData("GET", "/doors/7?details=Colour", HttpStatusCode.BadRequest)]
        [InlineData("DELETE", "/slabs/3", HttpStatusCode.MethodNotAllowed)]
        public void DefaultHandlingAnswersErrorsWithStatus(string method, string path, HttpStatusCode status)
        {
            // Cleared first because deleted is static and other cases of this theory also touch
            // it.
            deleted.Clear();
            // Every error answer must carry an error member and none may reach DeleteDoors; for
            // "7,99" the unknown 99 stops the whole deletion, so 7 is not deleted either.
            Assert.NotNull(Request(method, path, status)["error"]);
            Assert.Empty(deleted);
        }

        [Theory]
        [InlineData(null, true)]
        [InlineData("{}", true)]
        [InlineData("not json", true)]
        [InlineData("{\"guid\":\"g\"}", false)]
        public void UserDataIsDefaultWithoutProperties(string text, bool isDefault)
        {
            // Null, an empty object and unparsable text all count as default; only text with a
            // member, here guid, does not, and none of them hold element synchronisation.
            using (SolveriaUserData data = new SolveriaUserData())
            {
                data.Set(text);
                Assert.Equal(isDefault, data.IsDefault());
                Assert.False(data.HasElementSynchronization());
            }
        }

        [Theory]
        [InlineData("\"parentElement\":12,\"syncHeading\":true", true)]
        [InlineData("\"parentElement\":\"12\",\"syncPosition\":\"EPositionSyncCartesian\",\"positionOffsetX\":0.5", true)]
        [InlineData("\"parentElement\":12,\"flippedMirror\":true", false)] // nothing to follow
        [InlineData("\"syncHeading\":true", false)] // no parent
        public void SynchronisationIsEnabledWithParentAndSomeSync(string members, bool enabled)
        {
            using (SolveriaUserData data = new SolveriaUserData())
            {
                // Wraps the members in an elementSynchronization object next to a guid; the id
                // passed to GetElementSynchronization, 34, comes back as TargetElement.
                data.Set("{\"guid\":\"g\",\"elementSynchronization\":{" + members + "}}");
                ElementSynchronisationInfo info = data.GetElementSynchronization("34");
                Assert.Equal(enabled, info.IsEnabled());
                Assert.Equal("34", info.TargetElement.ToString());
                // Only this case checks parsing details: a parent given as the string "12" and a
                // sync mode given by its enum name must read back like their numeric forms.
                if (members.Contains("positionOffsetX"))
                    Assert.Equal((TPositionSynchronisation.EPositionSyncCartesian, 0.5, "12"), (info.SyncPosition, info.PositionOffsetX, info.ParentElement.ToString()));
            }
        }
    }
}
