/*
 * Main parses the model file, builds the model in one transaction and saves it to the model's own
 * path. It then loads the add-in from its manifest and calls OnStartup before
 * OpenAndActivateDocument opens that saved file. Three statics are shared by every step: doc; ids,
 * which maps model names of levels, types, symbols, materials and elements to element ids; and
 * shown, which holds the element names Print lists. Later actions and requests refer to elements
 * only by model name, resolved through ids.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace SolveriaAddonHost
{
    /// <summary>
    /// Does Revit's part for the Solveria add-in on the Revit stand-in: builds the model of a JSON file (lengths in metres,
    /// angles in degrees), starts the add-in its manifest names, opens the document, then runs the model's actions, each
    /// in a transaction, and prints every element's position and orientation after each.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Levels, types, symbols, materials and elements share one namespace, so a later entry
        /// with the same name replaces an earlier one.
        /// </summary>
        static readonly Dictionary<string, ElementId> ids = new Dictionary<string, ElementId>();
        /// <summary>
        /// Element names in the order they were added. Deleting an element does not remove its
        /// name, so Print then reports it as deleted.
        /// </summary>
        static readonly List<string> shown = new List<string>();
        static Document doc;

        static int Main(string[] args)
        {
            // Returns exit code 2 for wrong usage and 0 after every action has run.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: mono SolveriaAddonHost.exe model.json");
                return 2;
            }
            string path = Path.GetFullPath(args[0]);
            JObject model = JObject.Parse(File.ReadAllText(path));
            var app = new Application();
            var uiApp = new UIApplication(app);

            // Everything in the model file except its actions is created in this one transaction,
            // before the add-in is started.
            doc = app.NewProjectDocument("");
            using (var t = new Transaction(doc, "Load model"))
            {
                t.Start();
                Build(model);
                t.Commit();
            }
            doc.SaveAs(path);

            // As Revit does: the manifest names the add-in's assembly, its class and its id
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            XElement addIn = XDocument.Load(Path.Combine(dir, "Solveria.Addon.addin")).Root.Element("AddIn");
            // The assembly path is relative to this program's directory. An unknown FullClassName
            // makes CreateInstance return null, and the OnStartup call below then throws.
            var addInApp = (IExternalApplication)Assembly.LoadFrom(Path.Combine(dir, (string)addIn.Element("Assembly"))).CreateInstance((string)addIn.Element("FullClassName"));
            var uiControlled = new UIControlledApplication(app, new AddInId(new Guid((string)addIn.Element("AddInId"))));
            addInApp.OnStartup(uiControlled);
            uiApp.OpenAndActivateDocument(path);
            Print("opened " + Path.GetFileName(path));

            int n = 0;
            // A model without actions only opens and closes the document. n numbers the printed
            // steps, and requests and other actions share one count.
            foreach (JObject action in model["actions"] ?? new JArray())
            {
                using (var t = new Transaction(doc, (string)action["action"]))
                {
                    t.Start();
                    // A request runs in a transaction like any other action but prints its own
                    // answer. continue skips the element listing below, and the using block still
                    // disposes the committed transaction.
                    if ((string)action["action"] == "request")
                    {
                        Request(++n, (string)action["method"], (string)action["path"]);
                        t.Commit();
                        continue;
                    }
                    Apply(action);
                    t.Commit();
                }
                // Prints the step number and the action as compact JSON, then the state of every
                // element.
                Print(++n + ". " + action.ToString(Formatting.None));
            }

            // The document is closed without saving, so the actions' changes are not written to
            // the saved file. The add-in is shut down only after the document is closed.
            doc.Close(false);
            addInApp.OnShutdown(uiControlled);
            return 0;
        }

        /// <summary>
        /// Levels, types and symbols are created first because elements look them up by name.
        /// Elements are added in file order, so a host or level must come before anything that
        /// names it. All four lists must be present: a missing one is null and its foreach throws.
        /// </summary>
        static void Build(JObject model)
        {
            foreach (JObject level in model["levels"])
            {
                ids[(string)level["id"]] = Level.Create(doc, M(level["elevation"])).Id;
            }
            foreach (JObject type in model["types"])
            {
                // Every layer gets the Structure function. Its width is in metres, and its
                // material is named, created on first use and reused after that.
                var layers = type["layers"].Select(l => new CompoundStructureLayer(M(l["width"]), MaterialFunctionAssignment.Structure, Material((string)l["material"]))).ToList();
                var structure = CompoundStructure.CreateSimpleCompoundStructure(layers);
                string kind = (string)type["kind"], name = (string)type["id"];
                // Any kind other than "wall" or "floor" gives a roof type.
                ids[name] = kind == "wall" ? new WallType(doc, name, structure).Id : kind == "floor" ? new FloorType(doc, name, structure).Id : (ElementId)new RoofType(doc, name, structure).Id;
            }
            foreach (JObject symbol in model["symbols"])
            {
                var family = new Family(doc, (string)symbol["family"], (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), (string)symbol["category"]));
                // The symbol's id also serves as its type name. Width and height are in metres.
                ids[(string)symbol["id"]] = new FamilySymbol(family, (string)symbol["id"], M(symbol["width"]), M(symbol["height"])).Id;
            }
            foreach (JObject element in model["elements"])
            {
                Add(element);
            }
        }

        static void Add(JObject e)
        {
            // host and level are optional in the JSON, but walls, floors and roofs read level.Id
            // or level.Elevation, so for them a missing level throws.
            Element host = e["host"] != null ? Get(e["host"]) : null;
            Level level = e["level"] != null ? (Level)Get(e["level"]) : null;
            Element element;
            switch ((string)e["kind"])
            {
                case "wall":
                    // The wall runs from start to end, both in metres, with the given height. The
                    // zero is the base offset, and the two false flags are flip and structural.
                    element = Wall.Create(doc, Line.CreateBound(P(e["start"]), P(e["end"])), ids[(string)e["type"]], level.Id, M(e["height"]), 0, false, false);
                    break;
                case "instance":
                    element = doc.Create.NewFamilyInstance(P(e["point"]), (FamilySymbol)Get(e["symbol"]), host, level, StructuralType.NonStructural);
                    break;
                case "opening":
                    // An opening must be hosted by a wall. min and max are opposite corners of its
                    // rectangle.
                    element = doc.Create.NewOpening((Wall)host, P(e["min"]), P(e["max"]));
                    break;
                case "floor":
                    // The floor outline is drawn at z 0, and the level supplies the floor's
                    // height.
                    element = Floor.Create(doc, new List<CurveLoop> { CurveLoop.Create(Outline(e["outline"], 0).ToList()) }, ids[(string)e["type"]], level.Id);
                    break;
                default:
                    // Any other kind is a footprint roof, with its outline placed at the level's
                    // elevation.
                    var footprint = new CurveArray();
                    foreach (Curve curve in Outline(e["outline"], level.Elevation))
                    {
                        footprint.Append(curve);
                    }
                    element = doc.Create.NewFootPrintRoof(footprint, level, (RoofType)Get(e["type"]), out ModelCurveArray mapping);
                    break;
            }
            // A repeated element id replaces the earlier entry in ids but appears twice in shown,
            // and both lines then print the newer element.
            ids[(string)e["id"]] = element.Id;
            shown.Add((string)e["id"]);

            if (e["userData"] is JObject userData)
            {
                // The model names parents by their ids in the model file; the user data names them by element id
                if (userData["elementSynchronization"]?["parentElement"] is JValue parent && ids.TryGetValue((string)parent, out ElementId parentId))
                {
                    // For example, a parentElement of "W1" is replaced by wall W1's element id as
                    // text. A name that is not yet in ids is left unchanged.
                    parent.Value = parentId.ToString();
                }
                // The user data is stored compactly in the SolveriaUserData string parameter, the
                // same parameter UserDataStorage.ReadData looks up.
                element.AddParameter("SolveriaUserData", StorageType.String).Set(userData.ToString(Formatting.None));
            }
        }

        static void Apply(JObject action)
        {
            // For "add", the element key holds a whole object rather than a name, so no lookup
            // happens. Every other action names an element that already exists.
            Element element = action["element"] is JValue ? Get(action["element"]) : null;
            switch ((string)action["action"])
            {
                case "add":
                    Add((JObject)action["element"]);
                    break;
                case "move":
                    ElementTransformUtils.MoveElement(doc, element.Id, P(action["by"]));
                    break;
                case "rotate":
                    // The rotation axis is vertical and passes through the "about" point. The
                    // angle is given in degrees, so 90 becomes π/2 radians, counterclockwise as
                    // seen from above.
                    ElementTransformUtils.RotateElement(doc, element.Id, Line.CreateUnbound(P(action["about"]), XYZ.BasisZ), (double)action["angle"] * Math.PI / 180);
                    break;
                case "flip":
                    // A wall swaps its sides; any other element is cast to a family instance and
                    // its facing is flipped.
                    if (element is Wall wall)
                    {
                        wall.Flip();
                    }
                    else
                    {
                        ((FamilyInstance)element).flipFacing();
                    }
                    break;
                case "resize":
                    // Either key may be omitted. height sets the wall's unconnected height.
                    if (action["height"] != null)
                    {
                        element.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).Set(M(action["height"]));
                    }
                    if (action["length"] != null)
                    {
                        var location = (LocationCurve)element.Location;
                        // The start point stays fixed and the end moves along the line. With
                        // false, Evaluate takes a raw parameter, which on a bound line is the
                        // distance from its start, so a length of 3 gives a 3 m wall.
                        location.Curve = Line.CreateBound(location.Curve.GetEndPoint(0), location.Curve.Evaluate(M(action["length"]), false));
                    }
                    break;
                case "delete":
                    // The name stays in ids and shown, so Print then lists it as deleted.
                    doc.Delete(element.Id);
                    break;
                default:
                    // The throw leaves the using block without a Commit, so the transaction rolls
                    // back and the uncaught exception ends the program.
                    throw new ArgumentException("unknown action " + action["action"]);
            }
        }

        /// <summary>
        /// The connector core's part: sends a request to the add-in's element handler and prints the answer. A name of
        /// the model file in braces in the path stands for its element's id ("/doors/{D1}").
        /// </summary>
        static void Request(int n, string method, string path)
        {
            // For example, "/doors/{D1}" becomes "/doors/" followed by D1's element id. An unknown
            // name throws KeyNotFoundException.
            path = Regex.Replace(path, @"\{(\w+)\}", m => ids[m.Groups[1].Value].ToString());
            // The answer is printed as the step number, method, resolved path, numeric status and
            // status name, followed by the body on an indented line.
            var (status, body) = MelroBex.SolveriaCommon.Request(method, path);
            Console.WriteLine("{0}. {1} {2} -> {3} {4}", n, method, path, (int)status, status);
            Console.WriteLine("  " + body);
        }

        static void Print(string title)
        {
            Console.WriteLine(title);
            foreach (string name in shown)
            {
                // A deleted element gives null, so its line shows "deleted" and an empty type
                // name.
                Element e = doc.GetElement(ids[name]);
                string text;
                if (e == null)
                {
                    text = "deleted";
                }
                else if (e.Location is LocationCurve lc)
                {
                    // Any element with a curve location is cast to Wall. Its height is converted
                    // from feet at 0.3048 m per foot.
                    Wall wall = (Wall)e;
                    text = string.Format(CultureInfo.InvariantCulture, "{0} -> {1}  height {2:0.###}  facing {3}{4}", F(lc.Curve.GetEndPoint(0)), F(lc.Curve.GetEndPoint(1)),
                        wall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).AsDouble() * 0.3048, D(wall.Orientation), wall.Flipped ? "  flipped" : "");
                }
                else if (e is FamilyInstance fi)
                {
                    // The host is named by its model name, found by matching its element id
                    // against the entries in shown.
                    text = "at " + F(((LocationPoint)fi.Location).Point) + "  facing " + D(fi.FacingOrientation) + "  hand " + D(fi.HandOrientation) + (fi.Host != null ? "  in " + shown.First(s => ids[s] == fi.Host.Id) : "");
                }
                else
                {
                    // Openings, floors and roofs are shown by the corners of their bounding box in
                    // metres.
                    BoundingBoxXYZ box = e.get_BoundingBox(null);
                    text = "box " + F(box.Min) + " .. " + F(box.Max);
                }
                // The name is padded to 3 characters and the type name to 15, followed by the
                // text.
                Console.WriteLine("  {0,-3} {1,-15} {2}", name, e?.GetType().Name, text);
            }
        }

        static Element Get(JToken name)
        {
            return doc.GetElement(ids[(string)name]);
        }

        /// <summary>
        /// Materials share the ids map, so a material named like a level or type resolves to that
        /// element's id instead.
        /// </summary>
        static ElementId Material(string name)
        {
            if (!ids.TryGetValue(name, out ElementId id))
            {
                ids[name] = id = Autodesk.Revit.DB.Material.Create(doc, name);
            }
            return id;
        }

        static IEnumerable<Curve> Outline(JToken points, double z)
        {
            // Outline points are [x, y] pairs in metres, placed at z, which is already in feet.
            // Each point joins the next and the last joins the first, so 4 points give 4 lines.
            var p = points.Select(q => new XYZ(M(q[0]), M(q[1]), z)).ToList();
            return p.Select((q, i) => (Curve)Line.CreateBound(q, p[(i + 1) % p.Count]));
        }

        static double M(JToken metres)
        {
            // Converts metres to feet: 3.048 m gives 10 ft.
            return (double)metres / 0.3048;
        }

        static XYZ P(JToken metres)
        {
            return new XYZ(M(metres[0]), M(metres[1]), M(metres[2]));
        }

        static string F(XYZ feet)
        {
            // Values are rounded to millimetres. Adding 0 turns a rounded -0 into 0, so it prints
            // without a minus sign.
            return string.Format(CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###}, {2:0.###})", Math.Round(feet.X * 0.3048, 3) + 0, Math.Round(feet.Y * 0.3048, 3) + 0, Math.Round(feet.Z * 0.3048, 3) + 0);
        }

        static string D(XYZ direction)
        {
            // Only the X and Y of a direction are shown, rounded to two places, and adding 0 turns
            // -0 into 0.
            return string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##})", Math.Round(direction.X, 2) + 0, Math.Round(direction.Y, 2) + 0);
        }
    }
}
