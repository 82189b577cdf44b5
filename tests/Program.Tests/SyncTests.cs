/*
 * Runs element synchronisation end to end through the add-in's App.OnStartup on a Revit document
 * that the constructor fills with a level, a wall, a lamp symbol and a door symbol. Each test
 * gives target instances a SolveriaUserData parameter naming a parent element and the sync
 * members, calls Start, then changes the parent inside a transaction and checks where the targets
 * ended up. Most tests create their targets before Start, which registers the add-in and then
 * saves and reopens the document; AnElementAddedWithSyncDataIsPlacedAtOnce starts first to cover
 * an element added afterwards. Expected positions are written in metres and turned into feet by M,
 * and Dispose shuts the add-in down only if Start ran.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Solveria.Addon;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Element synchronisation through the add-in's start (Solveria.Addon.App) on the Revit stand-in: a 6 m wall along X
    /// (250 mm wide), targets placed in it by their user data. Lengths in the tests are metres.
    /// </summary>
    public class SyncTests : IDisposable
    {
        /// <summary>
        /// Metres per foot; a length in metres divided by it gives the feet that the document works
        /// in.
        /// </summary>
        const double Ft = 0.3048;
        readonly Application app = new Application();
        /// <summary>
        /// Passed to both OnStartup and OnShutdown, so the add-in is started and shut down with the
        /// same object.
        /// </summary>
        readonly UIControlledApplication uiControlled;
        readonly App addIn = new App();
        readonly Document doc;
        Level level;
        Wall wall;
        FamilySymbol lamp, door;
        /// <summary>
        /// Set by Start, so Dispose calls OnShutdown only for an add-in that was started.
        /// </summary>
        bool started;

        public SyncTests()
        {
            // Built for its effect only; the object is not kept.
            new UIApplication(app);
            uiControlled = new UIControlledApplication(app, new AddInId(Guid.NewGuid()));
            doc = app.NewProjectDocument("");
            Change(() =>
            {
                level = Level.Create(doc, 0);
                // Width 0.25 m, so the 0.125 m in the reference-line test is half the wall's
                // width.
                var type = new WallType(doc, "Wall 250", 0.25 / Ft);
                // Its midpoint is at x = 3, which is where positionOrigin 0.5 places a target in
                // the tests below.
                wall = Wall.Create(doc, Line.CreateBound(M(0, 0, 0), M(6, 0, 0)), type.Id, level.Id, 3 / Ft, 0, false, false);
                // Lamp 0.3 by 0.3 m; the door symbol is 0.9 m wide and 2.1 m high, so its hole
                // spans 0.45 m on either side of its point.
                lamp = new FamilySymbol(new Family(doc, "Lamp", BuiltInCategory.OST_GenericModel), "Lamp", 0.3 / Ft, 0.3 / Ft);
                door = new FamilySymbol(new Family(doc, "Door", BuiltInCategory.OST_Doors), "Door 900", 0.9 / Ft, 2.1 / Ft);
            });
        }

        public void Dispose()
        {
            if (started)
            {
                addIn.OnShutdown(uiControlled);
            }
        }

        [Fact]
        public void TargetsFollowTheirHostWallThroughMoveRotationAndFlip()
        {
            FamilyInstance absolute = null, relative = null, elevation = null;
            Change(() =>
            {
                // Mode 1 at the wall's middle, raised 1 m by positionOffsetZ, and turned with the
                // wall's heading.
                absolute = Target(wall, "\"syncPosition\":1,\"positionOrigin\":0.5,\"positionOffsetZ\":1,\"syncHeading\":true");
                relative = Target(wall, "\"syncPosition\":2,\"positionOrigin\":0.5,\"positionOffsetY\":1");
                // Mode 3 is placed by hand at (2, 1, 0) and given only positionOriginZ 1.
                elevation = Target(wall, "\"syncPosition\":3,\"positionOriginZ\":1", M(2, 1, 0));
            });
            Start();

            Change(() => wall.Location.Move(M(1, 0, 0)));
            // After the 1 m move the midpoint is at x 4: mode 1 gives (4, 0, 1), mode 2 offsets 1
            // m along Y to (4, 1, 0), and mode 3 keeps its x and y and takes z 3, the top of the 3
            // m wall.
            AssertAt(4, 0, 1, absolute);
            AssertAt(4, 1, 0, relative);
            AssertAt(2, 1, 3, elevation);

            // A quarter turn about (1, 0) takes the moved wall from (1,0)–(7,0) to (1,0)–(1,6),
            // midpoint (1, 3). The relative target's 1 m Y offset turns with the wall and ends on
            // the -X side at (0, 3, 0).
            Change(() => wall.Location.Rotate(Line.CreateUnbound(M(1, 0, 0), XYZ.BasisZ), Math.PI / 2));
            AssertAt(1, 3, 1, absolute);
            Assert.True(absolute.FacingOrientation.IsAlmostEqualTo(wall.Orientation));
            AssertAt(0, 3, 0, relative);

            Change(() => wall.Flip());
            // After the flip the relative offset lies on the other side of the wall, at x 2
            // instead of 0.
            AssertAt(2, 3, 0, relative);
            Assert.True(absolute.FacingOrientation.IsAlmostEqualTo(wall.Orientation));
        }

        [Fact]
        public void DeletingTheHostDeletesOnlyTargetsThatSyncExistence()
        {
            FamilyInstance existence = null, position = null;
            Change(() =>
            {
                existence = Target(wall, "\"syncExistence\":true");
                position = Target(wall, "\"syncPosition\":1");
            });
            Start();

            // Only the target with syncExistence is deleted with its parent; the position-only
            // target must remain.
            Change(() => doc.Delete(wall.Id));

            Assert.Null(doc.GetElement(existence.Id));
            Assert.NotNull(doc.GetElement(position.Id));
        }

        [Fact]
        public void AnElementAddedWithSyncDataIsPlacedAtOnce()
        {
            Start();
            FamilyInstance added = null;

            // positionOrigin 1 is the wall's end at x 6, so the new target is expected there right
            // after this commit, with no change to the wall.
            Change(() => added = Target(wall, "\"syncPosition\":1,\"positionOrigin\":1"));

            AssertAt(6, 0, 0, added);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ReferenceLineOffsetLiesOnTheExteriorSideOfTheHost(bool flipped)
        {
            FamilyInstance target = null;
            Change(() =>
            {
                if (flipped)
                {
                    wall.Flip();
                }
                target = Target(wall, "\"syncPosition\":1,\"positionOrigin\":0.5,\"positionReference\":100");
            });
            Start();

            Change(() => wall.Location.Move(M(1, 0, 0)));

            // positionReference 100 puts the point on the exterior side, half the 0.25 m width
            // along wall.Orientation; flipping turns the orientation round, and the expected point
            // follows it in both cases.
            Assert.True(((LocationPoint)target.Location).Point.IsAlmostEqualTo(M(4, 0, 0) + wall.Orientation * (0.125 / Ft), 1e-9));
        }

        [Theory]
        [InlineData(false, 1.55)]
        [InlineData(true, 2.45)]
        public void TargetOfAHostedInsertIsPlacedFromTheCentreOfItsHole(bool flipped, double along)
        {
            FamilyInstance target = null;
            Change(() =>
            {
                if (flipped)
                {
                    wall.Flip();
                }
                // The door sits at x 2, so its 0.9 m hole spans 1.55 to 2.45; origin 0 lands at
                // 1.55 for the unflipped wall and at 2.45 for the flipped one, and the 1 m move
                // along Y gives y 1.
                var insert = doc.Create.NewFamilyInstance(M(2, 0, 0), door, wall, level, StructuralType.NonStructural);
                target = Target(insert, "\"syncPosition\":1,\"positionOrigin\":0");
            });
            Start();

            Change(() => wall.Location.Move(M(0, 1, 0)));

            AssertAt(along, 1, 0, target);
        }

        [Fact]
        public void ATargetSyncingHeightFromAFreeStandingInstanceGetsTheInstancesHeight()
        {
            FamilyInstance post = null, target = null;
            Change(() =>
            {
                // A free-standing post of a 1.2 m high symbol of the lamp family; the target,
                // which syncs only height, is expected to get elevation 1.2 m once the post moves.
                post = doc.Create.NewFamilyInstance(M(2, 2, 0), new FamilySymbol(lamp.Family, "Post", 0.4 / Ft, 1.2 / Ft), level, StructuralType.NonStructural);
                target = Target(post, "\"syncHeight\":true");
            });
            Start();

            Change(() => post.Location.Move(M(1, 0, 0)));

            Assert.Equal(1.2, target.get_Parameter(BuiltInParameter.INSTANCE_ELEVATION_PARAM).AsDouble() * Ft, 9);
        }

        [Fact]
        public void HeadingAndInclinationTurnATargetInItsPlaceAndOnlyOnce()
        {
            FamilyInstance target = null;
            // Placed at (2, 1, 0) without position sync, so it must stay where it is through both
            // changes.
            Change(() => target = Target(wall, "\"syncHeading\":true,\"syncInclination\":true,\"inclinationOffset\":0.5", M(2, 1, 0)));
            Start();

            Change(() => wall.Location.Rotate(Line.CreateUnbound(M(1, 0, 0), XYZ.BasisZ), Math.PI / 2));
            Change(() => wall.Location.Move(M(1, 0, 0)));

            AssertAt(2, 1, 0, target);
            Assert.True(target.FacingOrientation.IsAlmostEqualTo(wall.Orientation));
            // The tilt must be 0.5 rad, not 1.0: the inclination offset is applied once even
            // though two changes followed.
            Assert.True(target.GetTransform().BasisZ.IsAlmostEqualTo(new XYZ(0, -Math.Sin(0.5), Math.Cos(0.5))));
        }

        [Fact]
        public void AWallTargetMovesWithItsSource()
        {
            Wall other = null;
            Change(() =>
            {
                other = Wall.Create(doc, Line.CreateBound(M(0, 5, 0), M(6, 5, 0)), wall.WallType.Id, level.Id, 3 / Ft, 0, false, false);
                // A wall as target of another wall; this user data has no guid member.
                other.AddParameter("SolveriaUserData", StorageType.String).Set("{\"elementSynchronization\":{\"parentElement\":\"" + wall.Id + "\",\"syncPosition\":1,\"positionOrigin\":0.5,\"positionOffsetY\":5}}");
            });
            Start();

            Change(() => wall.Location.Move(M(1, 0, 0)));

            // The computed point, the moved midpoint (4, 0) plus 5 m along Y, is where the target
            // wall's start point is expected, not its midpoint.
            Assert.True(((LocationCurve)other.Location).Curve.GetEndPoint(0).IsAlmostEqualTo(M(4, 5, 0)));
        }

        [Fact]
        public void ATargetTakesTheLevelOfASourceHostedByAFloor()
        {
            FamilyInstance post = null, target = null;
            Change(() =>
            {
                var corners = new[] { M(0, 0, 0), M(6, 0, 0), M(6, 4, 0), M(0, 4, 0) };
                var outline = CurveLoop.Create(corners.Select((p, i) => (Curve)Line.CreateBound(p, corners[(i + 1) % 4])).ToList());
                var layers = new List<CompoundStructureLayer> { new CompoundStructureLayer(0.2 / Ft, MaterialFunctionAssignment.Structure, Material.Create(doc, "Concrete")) };
                var floor = Floor.Create(doc, new List<CurveLoop> { outline }, new FloorType(doc, "Slab", CompoundStructure.CreateSimpleCompoundStructure(layers)).Id, level.Id);
                post = doc.Create.NewFamilyInstance(M(2, 2, 0), lamp, floor, level, StructuralType.NonStructural);
                target = Target(post, "\"syncFloorIndex\":true");
                // The target is moved to a new level at 3 m, so syncFloorIndex must bring it back
                // to the level of the floor-hosted post.
                target.get_Parameter(BuiltInParameter.FAMILY_LEVEL_PARAM).Set(Level.Create(doc, 3 / Ft).Id);
            });
            Start();

            Change(() => post.Location.Move(M(1, 0, 0)));

            Assert.Equal(level.Id, target.LevelId);
        }

        [Fact]
        public void NestedUpdatesStopAtTheThirdLevelAndRestartWithTheNextChange()
        {
            // chain[0] follows the wall's middle and each later target sits 1 m along X from the
            // one before, all starting at the origin.
            var chain = new FamilyInstance[4];
            Change(() =>
            {
                chain[0] = Target(wall, "\"syncPosition\":1,\"positionOrigin\":0.5");
                for (int i = 1; i < chain.Length; i++)
                {
                    chain[i] = Target(chain[i - 1], "\"syncPosition\":1,\"positionOffsetX\":1");
                }
            });
            Start();

            Change(() => wall.Location.Move(M(0, 1, 0)));
            // After the first move chain[0..2] are at x 3, 4, 5 with y 1, while chain[3], the
            // fourth level, is left at the origin.
            AssertAt(5, 1, 0, chain[2]);
            AssertAt(0, 0, 0, chain[3]);

            Change(() => wall.Location.Move(M(0, 1, 0)));
            // A second change starts the cascade again from the wall: chain[0] and chain[2] both
            // move on to y 2.
            AssertAt(3, 2, 0, chain[0]);
            AssertAt(5, 2, 0, chain[2]);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ATargetWhoseSourceChangesFollowsTheNewSourceAfterItsUpdateOrAnUndo(bool undo)
        {
            Wall other = null;
            FamilyInstance target = null;
            Change(() =>
            {
                other = Wall.Create(doc, Line.CreateBound(M(0, 5, 0), M(6, 5, 0)), wall.WallType.Id, level.Id, 3 / Ft, 0, false, false);
                target = Target(wall, "\"syncPosition\":1,\"positionOrigin\":0.5");
            });
            Start();
            Change(() =>
            {
                // Points the target at the other wall. Without an undo the target is also moved,
                // so the updater sees a change on it; otherwise an undo report must make the
                // add-in read the new parent.
                target.LookupParameter("SolveriaUserData").Set("{\"elementSynchronization\":{\"parentElement\":\"" + other.Id + "\",\"syncPosition\":1,\"positionOrigin\":0.5}}");
                if (!undo)
                {
                    target.Location.Move(M(0, 1, 0)); // A geometry change, which the updater sees
                }
            });

            if (undo)
            {
                doc.ReportUndoRedo(UndoOperation.TransactionUndone);
            }
            Change(() => other.Location.Move(M(1, 0, 0)));

            // Moving the other wall by 1 m puts its midpoint, and so the target, at (4, 5, 0).
            AssertAt(4, 5, 0, target);
        }

        /// <summary>
        /// A lamp on the level at the given point, or the origin when none is given, whose user
        /// data names parent's id and the given sync members.
        /// </summary>
        FamilyInstance Target(Element parent, string sync, XYZ at = null)
        {
            var target = doc.Create.NewFamilyInstance(at ?? XYZ.Zero, lamp, level, StructuralType.NonStructural);
            target.AddParameter("SolveriaUserData", StorageType.String).Set("{\"elementSynchronization\":{\"parentElement\":\"" + parent.Id + "\"," + sync + "}}");
            return target;
        }

        void Start()
        {
            // started is set right after OnStartup, so Dispose shuts the add-in down even if
            // saving or reopening the document fails.
            addIn.OnStartup(uiControlled);
            started = true;
            doc.SaveAs("sync.rvt");
            app.OpenDocumentFile("sync.rvt");
        }

        void Change(Action change)
        {
            // Every test checks results right after Commit returns, so synchronisation is expected
            // to run within the committed transaction.
            using (var t = new Transaction(doc, "Test"))
            {
                t.Start();
                change();
                t.Commit();
            }
        }

        static XYZ M(double x, double y, double z)
        {
            return new XYZ(x, y, z) / Ft;
        }

        static void AssertAt(double x, double y, double z, Element element)
        {
            XYZ point = ((LocationPoint)element.Location).Point;
            // Compares within 1e-9 feet and reports the actual point converted to metres.
            Assert.True(point.IsAlmostEqualTo(M(x, y, z), 1e-9), "at " + point * Ft);
        }
    }
}
