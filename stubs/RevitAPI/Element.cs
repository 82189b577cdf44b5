// Stand-in for Revit (Autodesk.Revit.DB): plain in-memory elements, their parameters, locations and geometry.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
    public enum StorageType { None, Integer, Double, String, ElementId }

    public enum BuiltInParameter
    {
        INVALID = -1, WALL_USER_HEIGHT_PARAM = 1, WALL_BASE_OFFSET, WALL_BASE_CONSTRAINT, WALL_ATTR_WIDTH_PARAM, CURVE_ELEM_LENGTH,
        FLOOR_HEIGHTABOVELEVEL_PARAM, FLOOR_ATTR_THICKNESS_PARAM, LEVEL_PARAM, ROOF_BASE_LEVEL_PARAM, ROOF_LEVEL_OFFSET_PARAM, ROOF_ATTR_THICKNESS_PARAM,
        INSTANCE_ELEVATION_PARAM, INSTANCE_SILL_HEIGHT_PARAM, INSTANCE_HEAD_HEIGHT_PARAM, INSTANCE_LENGTH_PARAM, LEVEL_PARAM_OFFSET,
        FAMILY_LEVEL_PARAM, FAMILY_BASE_LEVEL_OFFSET_PARAM, FAMILY_TOP_LEVEL_OFFSET_PARAM, FAMILY_WIDTH_PARAM, FAMILY_HEIGHT_PARAM,
        DOOR_WIDTH, DOOR_HEIGHT, HOST_AREA_COMPUTED, HOST_VOLUME_COMPUTED, HOST_PERIMETER_COMPUTED, MATERIAL_ID_PARAM, LEVEL_ELEV,
    }

    public enum BuiltInCategory
    {
        INVALID = -1, OST_Walls = -2000100, OST_Doors, OST_Windows, OST_Floors, OST_Roofs, OST_GenericModel, OST_SWallRectOpening, OST_FloorOpening,
        OST_Levels, OST_Views, OST_Schedules, OST_Materials, OST_Lines, OST_IOSModelGroups, 
    }

    public class ElementId : IEquatable<ElementId>
    {
        public ElementId(int id) { IntegerValue = id; }
        public ElementId(BuiltInCategory category) : this((int)category) { }
        public int IntegerValue { get; }
        public static ElementId InvalidElementId { get; } = new ElementId(-1);
        public bool Equals(ElementId other) => !(other is null) && other.IntegerValue == IntegerValue;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => IntegerValue;
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
        public override string ToString() => IntegerValue.ToString(CultureInfo.InvariantCulture);
    }

    public class Definition
    {
        readonly ForgeTypeId spec;
        internal Definition(string name, ForgeTypeId spec) { Name = name; this.spec = spec; }
        public string Name { get; }
        public ForgeTypeId GetDataType() => spec;
    }

    public class InternalDefinition : Definition
    {
        internal InternalDefinition(BuiltInParameter parameter, ForgeTypeId spec) : base(parameter.ToString(), spec) { BuiltInParameter = parameter; }
        public BuiltInParameter BuiltInParameter { get; }
    }

    /// <summary>A value kept on the element, or read from (and written to) the model through get/set.</summary>
    public class Parameter
    {
        readonly Func<object> get;
        readonly Action<object> set;
        object value;

        internal Parameter(Element element, Definition definition, StorageType storageType, object value, Func<object> get, Action<object> set)
        {
            Element = element; Definition = definition; StorageType = storageType; this.get = get; this.set = set;
            this.value = value ?? (storageType == StorageType.Double ? 0d : storageType == StorageType.Integer ? 0 : storageType == StorageType.ElementId ? ElementId.InvalidElementId : (object)null);
        }

        public Element Element { get; }
        public Definition Definition { get; }
        public StorageType StorageType { get; }
        public bool IsReadOnly => get != null && set == null;
        object Value => get != null ? get() : value;
        public double AsDouble() => Value is double d ? d : 0;
        public int AsInteger() => Value is int i ? i : 0;
        public string AsString() => Value as string;
        public ElementId AsElementId() => Value as ElementId ?? ElementId.InvalidElementId;
        public bool Set(double value) => Put(StorageType.Double, value);
        public bool Set(int value) => Put(StorageType.Integer, value);
        public bool Set(string value) => Put(StorageType.String, value);
        public bool Set(ElementId value) => Put(StorageType.ElementId, value);

        bool Put(StorageType type, object v)
        {
            if (type != StorageType) return false;
            if (IsReadOnly) throw new InvalidOperationException("The parameter is read-only.");
            if (set != null) set(v); else value = v;
            Element.Changed(Definition is InternalDefinition);
            return true;
        }
    }

    public class ParameterSet : ApiArray<Parameter> { }


    public class ChangeType
    {
        internal ChangeType(string kind) { Kind = kind; }
        internal string Kind { get; }
    }

    public class Element : IDisposable
    {
        internal List<Parameter> parameters = new List<Parameter>();

        protected Element(Document document) { Document = document; document.Register(this); }
        public Document Document { get; private set; }
        public ElementId Id { get; internal set; }
        public virtual string Name { get; set; } = "";
        public Category Category { get; set; }
        public Location Location { get; protected set; }
        public ElementId LevelId { get; internal set; } = ElementId.InvalidElementId;
        public ElementId GroupId { get; internal set; } = ElementId.InvalidElementId;
        public ElementId DemolishedPhaseId { get; set; } = ElementId.InvalidElementId;
        public ParameterSet Parameters { get { var set = new ParameterSet(); parameters.ForEach(set.Append); return set; } }
        public Parameter get_Parameter(BuiltInParameter parameterId) => parameters.FirstOrDefault(p => (p.Definition as InternalDefinition)?.BuiltInParameter == parameterId);
        public Parameter LookupParameter(string name) => parameters.FirstOrDefault(p => p.Definition.Name == name);
        public virtual ElementId GetTypeId() => ElementId.InvalidElementId;
        public virtual double GetMaterialVolume(ElementId materialId) => 0;
        public virtual double GetMaterialArea(ElementId materialId, bool usePaintMaterial) => 0;
        public virtual ICollection<ElementId> GetGeneratingElementIds(GeometryObject geometryObject) => new List<ElementId> { Id };
        /// <summary>
        /// The options are ignored, so the same solids come back whatever view or detail level is
        /// asked for; Revit builds the geometry according to them.
        /// </summary>
        public GeometryElement get_Geometry(Options options) => new GeometryElement(Solids());
        /// <summary>
        /// The view is ignored and the box is built from the solid vertices, so an element with no
        /// solids gives null; Revit gives the box as seen in a view when one is passed.
        /// </summary>
        public BoundingBoxXYZ get_BoundingBox(View view) { var solids = Solids().ToList(); return solids.Count == 0 ? null : BoundingBoxXYZ.Of(solids.SelectMany(s => s.Vertices)); }
        public GeometryObject GetGeometryObjectFromReference(Reference reference) => Solids().First().Faces[reference.FaceIndex];
        public static ChangeType GetChangeTypeGeometry() => new ChangeType("Geometry");
        public static ChangeType GetChangeTypeElementAddition() => new ChangeType("Addition");
        public void Dispose() { }

        /// <summary>Stand-in host hook: adds a named parameter (e.g. the string "SolveriaUserData") to this element or type.</summary>
        public Parameter AddParameter(string name, StorageType storageType) => Keep(new Parameter(this, new Definition(name, storageType == StorageType.Double ? SpecTypeId.Number : null), storageType, null, null, null));

        internal virtual IEnumerable<Solid> Solids() => Enumerable.Empty<Solid>();
        internal void Changed(bool geometry = true) => Document.Touch(this, geometry);
        internal double LevelElevation => (Document.GetElement(LevelId) as Level)?.Elevation ?? 0;
        internal Parameter Keep(Parameter p) { parameters.Add(p); return p; }
        internal Parameter Add(BuiltInParameter id, StorageType type, ForgeTypeId spec, object value = null, Func<object> get = null, Action<object> set = null) => Keep(new Parameter(this, new InternalDefinition(id, spec), type, value, get, set));
        internal Parameter Add(BuiltInParameter id, Func<object> get, Action<object> set = null) => Add(id, StorageType.Double, SpecTypeId.Length, null, get, set);
        internal Parameter Add(BuiltInParameter id, double value) => Add(id, StorageType.Double, SpecTypeId.Length, value);
        internal void Categorize(BuiltInCategory category) => Category = Document.Settings.Categories.get_Item(category);

        internal Element CopyTo(Document destination)
        {
            var copy = (Element)MemberwiseClone();
            copy.Document = destination;
            copy.parameters = parameters.ToList();
            destination.Register(copy);
            return copy;
        }
    }

    public class Location
    {
        internal Element Owner;
        public virtual bool Move(XYZ translation) => false;
        public virtual bool Rotate(Line axis, double angle) => false;
    }

    public class LocationPoint : Location
    {
        XYZ point;
        internal LocationPoint(Element owner, XYZ point) { Owner = owner; this.point = point; }
        public XYZ Point { get => point; set { point = value; Owner.Changed(); } }
        public double Rotation { get; private set; }
        /// <summary>The angle turned about the X axis (the inclination).</summary>
        internal double Tilt { get; private set; }
        public override bool Move(XYZ translation) { Point = point + translation; return true; }

        public override bool Rotate(Line axis, double angle)
        {
            Rotation += angle * Math.Sign(axis.Direction.Z);
            Tilt += angle * Math.Sign(axis.Direction.X);
            Point = Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin).OfPoint(point);
            return true;
        }
    }

    public class LocationCurve : Location
    {
        Curve curve;
        internal LocationCurve(Element owner, Curve curve) { Owner = owner; this.curve = curve; }
        public Curve Curve { get => curve; set { var old = curve; curve = value; (Owner as Wall)?.CurveMoved(old, value); Owner.Changed(); } }
        public override bool Move(XYZ translation) { Curve = curve.CreateTransformed(Transform.CreateTranslation(translation)); return true; }
        public override bool Rotate(Line axis, double angle) { Curve = curve.CreateTransformed(Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin)); return true; }

        /// <summary>The walls (this one included) with an end at the given end (0 or 1) of this curve.</summary>
        public ElementArray get_ElementsAtJoin(int end)
        {
            var p = curve.GetEndPoint(end);
            var result = new ElementArray();
            foreach (var wall in Owner.Document.Elements.OfType<Wall>())
                if (wall.Location is LocationCurve lc && (lc.Curve.GetEndPoint(0).IsAlmostEqualTo(p, 1e-6) || lc.Curve.GetEndPoint(1).IsAlmostEqualTo(p, 1e-6)))
                    result.Append(wall);
            return result;
        }
    }

    public class Category
    {
        internal Category(ElementId id, string name) { Id = id; Name = name; }
        public ElementId Id { get; }
        public string Name { get; }
        public CategoryNameMap SubCategories { get; } = new CategoryNameMap();
    }

    public class CategoryNameMap : IEnumerable<Category>
    {
        internal readonly Dictionary<string, Category> items = new Dictionary<string, Category>();
        public Category get_Item(string name) => items.TryGetValue(name, out var c) ? c : null;
        public IEnumerator<Category> GetEnumerator() => items.Values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Categories
    {
        readonly Dictionary<BuiltInCategory, Category> items = new Dictionary<BuiltInCategory, Category>();
        public Category get_Item(BuiltInCategory category) => items.TryGetValue(category, out var c) ? c : items[category] = new Category(new ElementId(category), category.ToString().Replace("OST_", ""));
    }

    public class Settings
    {
        public Categories Categories { get; } = new Categories();
    }

    public class Level : Element
    {
        double elevation;
        Level(Document document, double elevation) : base(document)
        {
            this.elevation = elevation; Name = "Level " + Id; Categorize(BuiltInCategory.OST_Levels);
            Add(BuiltInParameter.LEVEL_ELEV, () => Elevation, v => Elevation = (double)v);
        }

        public static Level Create(Document document, double elevation) => new Level(document, elevation);
        public double Elevation { get => elevation; set { elevation = value; Changed(); } }
    }

    public class Material : Element
    {
        Material(Document document, string name) : base(document) { Name = name; Categorize(BuiltInCategory.OST_Materials); }
        /// <summary>
        /// Names are not checked here; Revit throws when the name is already used by another
        /// material.
        /// </summary>
        public static ElementId Create(Document document, string name) => new Material(document, name).Id;
    }

    public enum MaterialFunctionAssignment { None, Structure, Substrate, Insulation, Finish1, Finish2, Membrane, StructuralDeck }

    public class CompoundStructureLayer
    {
        public CompoundStructureLayer(double width, MaterialFunctionAssignment function, ElementId materialId) { Width = width; Function = function; MaterialId = materialId; }
        public double Width { get; set; }
        public MaterialFunctionAssignment Function { get; set; }
        public ElementId MaterialId { get; set; }
    }

    public class CompoundStructure : IDisposable
    {
        readonly List<CompoundStructureLayer> layers;
        CompoundStructure(IEnumerable<CompoundStructureLayer> layers) { this.layers = layers.ToList(); }
        public static CompoundStructure CreateSimpleCompoundStructure(IList<CompoundStructureLayer> layers) => new CompoundStructure(layers);
        public static CompoundStructure CreateSingleLayerCompoundStructure(MaterialFunctionAssignment layerFunction, double width, ElementId materialId) => new CompoundStructure(new[] { new CompoundStructureLayer(width, layerFunction, materialId) });
        public IList<CompoundStructureLayer> GetLayers() => layers.ToList();
        public double GetWidth() => layers.Sum(l => l.Width);
        public void Dispose() { }
    }

    public class ElementType : Element
    {
        protected ElementType(Document document, string name) : base(document) { Name = name; }
    }

    public class HostObjAttributes : ElementType
    {
        CompoundStructure structure;
        protected HostObjAttributes(Document document, string name, CompoundStructure structure) : base(document, name) { this.structure = structure; }
        public CompoundStructure GetCompoundStructure() => structure;
        internal double Thickness => structure?.GetWidth() ?? 0;
    }

    public class WallType : HostObjAttributes
    {
        public WallType(Document document, string name, double width) : this(document, name, CompoundStructure.CreateSingleLayerCompoundStructure(MaterialFunctionAssignment.Structure, width, ElementId.InvalidElementId)) { }
        public WallType(Document document, string name, CompoundStructure structure) : base(document, name, structure)
        {
            Categorize(BuiltInCategory.OST_Walls);
            Add(BuiltInParameter.WALL_ATTR_WIDTH_PARAM, () => Width);
        }

        public double Width => Thickness;
    }

    public class FloorType : HostObjAttributes
    {
        public FloorType(Document document, string name, CompoundStructure structure) : base(document, name, structure)
        {
            Categorize(BuiltInCategory.OST_Floors);
            Add(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM, () => Thickness);
        }
    }

    public class RoofType : HostObjAttributes
    {
        public RoofType(Document document, string name, CompoundStructure structure) : base(document, name, structure)
        {
            Categorize(BuiltInCategory.OST_Roofs);
            Add(BuiltInParameter.ROOF_ATTR_THICKNESS_PARAM, () => Thickness);
        }
    }

    public class HostObject : Element
    {
        protected ElementId typeId;
        /// <summary>A floor or roof has a plain location, neither point nor curve (a wall sets its curve).</summary>
        protected HostObject(Document document, ElementId typeId) : base(document) { this.typeId = typeId; Location = new Location { Owner = this }; }
        public override ElementId GetTypeId() => typeId;
        internal HostObjAttributes HostType => Document.GetElement(typeId) as HostObjAttributes;
        internal double Thickness => HostType?.Thickness ?? 0;
        /// <summary>Index of the exterior / interior face in the solid: here the top / bottom face.</summary>
        internal virtual int SideFaceIndex(ShellLayerType side) => side == ShellLayerType.Exterior ? 1 : 0;
        /// <summary>Net area of the exterior face, openings cut out.</summary>
        internal double HostArea => Solids().First().Faces[SideFaceIndex(ShellLayerType.Exterior)].Area;
        public override double GetMaterialVolume(ElementId materialId) => Layers(materialId).Sum(l => l.Width) * HostArea;
        public override double GetMaterialArea(ElementId materialId, bool usePaintMaterial) => Layers(materialId).Any() ? HostArea : 0;
        IEnumerable<CompoundStructureLayer> Layers(ElementId materialId) => HostType?.GetCompoundStructure()?.GetLayers().Where(l => l.MaterialId == materialId) ?? Enumerable.Empty<CompoundStructureLayer>();

        internal void AddHostParameters()
        {
            Add(BuiltInParameter.HOST_AREA_COMPUTED, StorageType.Double, SpecTypeId.Area, get: () => HostArea);
            Add(BuiltInParameter.HOST_VOLUME_COMPUTED, StorageType.Double, SpecTypeId.Volume, get: () => HostArea * Thickness);
        }

        /// <summary>A slab over the first loop, the other loops cut through it.</summary>
        internal Solid Slab(IList<CurveLoop> loops, double bottom, double thickness)
        {
            var flat = loops.Select(l => l.Points.Select(p => new XYZ(p.X, p.Y, bottom)).ToList()).ToList();
            var solid = Solid.Prism(flat[0], thickness);
            foreach (var hole in flat.Skip(1))
            {
                ((PlanarFace)solid.Faces[0]).AddHole(hole);
                ((PlanarFace)solid.Faces[1]).AddHole(hole.Select(p => p + new XYZ(0, 0, thickness)).ToList());
            }
            return solid;
        }
    }

    public class Wall : HostObject
    {
        bool flipped;

        Wall(Document document, Curve curve, ElementId typeId, ElementId levelId, double height, double offset) : base(document, typeId)
        {
            Categorize(BuiltInCategory.OST_Walls);
            LevelId = levelId;
            Location = new LocationCurve(this, curve);
            Add(BuiltInParameter.WALL_USER_HEIGHT_PARAM, height);
            Add(BuiltInParameter.WALL_BASE_OFFSET, offset);
            Add(BuiltInParameter.WALL_BASE_CONSTRAINT, StorageType.ElementId, null, null, () => LevelId, v => LevelId = (ElementId)v);
            Add(BuiltInParameter.CURVE_ELEM_LENGTH, () => Line.Length);
            AddHostParameters();
        }

        /// <summary>
        /// structural is ignored in this stub; in Revit it makes the wall structural.
        /// </summary>
        public static Wall Create(Document document, Curve curve, ElementId wallTypeId, ElementId levelId, double height, double offset, bool flip, bool structural) => new Wall(document, curve, wallTypeId, levelId, height, offset) { flipped = flip };

        public WallType WallType { get => Document.GetElement(typeId) as WallType; set { typeId = value.Id; Changed(); } }
        public double Width => WallType.Width;
        public bool Flipped => flipped;
        public void Flip() { flipped = !flipped; Changed(); }
        /// <summary>The exterior normal: left of the location line, opposite when flipped.</summary>
        public XYZ Orientation => flipped ? Left.Negate() : Left;
        Curve Line => ((LocationCurve)Location).Curve;
        XYZ Dir => (Line.GetEndPoint(1) - Line.GetEndPoint(0)).Normalize();
        XYZ Left => XYZ.BasisZ.CrossProduct(Dir);
        double Height => get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).AsDouble();
        double Bottom => Line.GetEndPoint(0).Z + get_Parameter(BuiltInParameter.WALL_BASE_OFFSET).AsDouble();
        internal override int SideFaceIndex(ShellLayerType side) => (side == ShellLayerType.Exterior) != flipped ? 4 : 2;
        internal IEnumerable<Element> Inserts => Document.Elements.Where(e => (e as FamilyInstance)?.Host == this || (e as Opening)?.Host == this).ToList();

        internal double Along(XYZ p) => (p - Line.GetEndPoint(0)).DotProduct(Dir);
        /// <summary>Points at distances t along the location line, s to its left, at height z.</summary>
        internal XYZ At(double t, double s, double z) { var p = Line.GetEndPoint(0) + Dir * t + Left * s; return new XYZ(p.X, p.Y, z); }

        /// <summary>Where an insert cuts this wall: from t0 to t1 along the location line, from z0 to z1.</summary>
        internal double[] Span(Element insert)
        {
            if (insert is FamilyInstance fi)
            {
                var p = ((LocationPoint)fi.Location).Point;
                return new[] { Along(p) - fi.Width / 2, Along(p) + fi.Width / 2, p.Z, p.Z + fi.Height };
            }
            var r = ((Opening)insert).BoundaryRect;
            return new[] { Along(r[0]), Along(r[1]), Math.Min(r[0].Z, r[1].Z), Math.Max(r[0].Z, r[1].Z) };
        }

        internal override IEnumerable<Solid> Solids()
        {
            double w = Width / 2, l = Line.Length;
            var solid = Solid.Prism(new[] { At(0, -w, Bottom), At(l, -w, Bottom), At(l, w, Bottom), At(0, w, Bottom) }, Height);
            foreach (var insert in Inserts)
            {
                var s = Span(insert);
                foreach (var side in new[] { 2, 4 })
                {
                    double o = side == 2 ? -w : w;
                    ((PlanarFace)solid.Faces[side]).AddHole(new[] { At(s[0], o, s[2]), At(s[1], o, s[2]), At(s[1], o, s[3]), At(s[0], o, s[3]) });
                }
            }
            yield return solid;
        }

        /// <summary>The wall itself, and at an end face the walls joined at that end.</summary>
        public override ICollection<ElementId> GetGeneratingElementIds(GeometryObject geometryObject)
        {
            var ids = new List<ElementId> { Id };
            if (geometryObject is Face face && (face.Index == 3 || face.Index == 5))
                foreach (var e in ((LocationCurve)Location).get_ElementsAtJoin(face.Index == 5 ? 0 : 1))
                    if (!ids.Contains(e.Id)) ids.Add(e.Id);
            return ids;
        }

        /// <summary>Hosted inserts keep their place along and across the location line when it moves.</summary>
        internal void CurveMoved(Curve from, Curve to)
        {
            XYZ a0 = from.GetEndPoint(0), d0 = (from.GetEndPoint(1) - a0).Normalize(), a1 = to.GetEndPoint(0), d1 = (to.GetEndPoint(1) - a1).Normalize();
            XYZ Map(XYZ p) { var q = p - a0; return a1 + d1 * q.DotProduct(d0) + XYZ.BasisZ.CrossProduct(d1) * q.DotProduct(XYZ.BasisZ.CrossProduct(d0)) + XYZ.BasisZ * q.Z; }
            foreach (var insert in Inserts)
            {
                if (insert.Location is LocationPoint lp) lp.Point = Map(lp.Point);
                else if (insert is Opening o) o.Move(Map);
            }
        }
    }

    public class FaceWall : HostObject
    {
        internal FaceWall(Document document, ElementId typeId) : base(document, typeId) { Categorize(BuiltInCategory.OST_Walls); }
    }

    public class Floor : HostObject
    {
        readonly IList<CurveLoop> profile;

        Floor(Document document, IList<CurveLoop> profile, ElementId typeId, ElementId levelId) : base(document, typeId)
        {
            this.profile = profile.ToList();
            Categorize(BuiltInCategory.OST_Floors);
            LevelId = levelId;
            Add(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM, 0.0);
            Add(BuiltInParameter.LEVEL_PARAM, StorageType.ElementId, null, null, () => LevelId, v => LevelId = (ElementId)v);
            Add(BuiltInParameter.HOST_PERIMETER_COMPUTED, () => this.profile.Sum(l => l.GetExactLength()));
            AddHostParameters();
        }

        public static Floor Create(Document document, IList<CurveLoop> profile, ElementId floorTypeId, ElementId levelId) => new Floor(document, profile, floorTypeId, levelId);
        public FloorType FloorType { get => Document.GetElement(typeId) as FloorType; set { typeId = value.Id; Changed(); } }
        /// <summary>The top lies at the level plus the height offset, the type's thickness below it.</summary>
        internal override IEnumerable<Solid> Solids() { yield return Slab(profile.Concat(Document.Elements.OfType<Opening>().Where(o => o.Host == this).Select(o => o.Profile)).ToList(), LevelElevation + get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM).AsDouble() - Thickness, Thickness); }
    }

    public class RoofBase : HostObject
    {
        protected RoofBase(Document document, ElementId typeId) : base(document, typeId) { Categorize(BuiltInCategory.OST_Roofs); }
        public RoofType RoofType { get => Document.GetElement(typeId) as RoofType; set { typeId = value.Id; Changed(); } }
    }

    /// <summary>A flat roof over its footprint: its base at the level plus the offset, the type's thickness above it.</summary>
    public class FootPrintRoof : RoofBase
    {
        readonly CurveLoop footprint;

        internal FootPrintRoof(Document document, CurveArray footPrint, Level level, RoofType roofType) : base(document, roofType.Id)
        {
            footprint = CurveLoop.Create(footPrint.ToList());
            LevelId = level.Id;
            Add(BuiltInParameter.ROOF_BASE_LEVEL_PARAM, StorageType.ElementId, null, null, () => LevelId, v => LevelId = (ElementId)v);
            Add(BuiltInParameter.ROOF_LEVEL_OFFSET_PARAM, 0.0);
            Add(BuiltInParameter.HOST_PERIMETER_COMPUTED, () => footprint.GetExactLength());
            AddHostParameters();
        }

        internal override IEnumerable<Solid> Solids() { yield return Slab(new[] { footprint }, LevelElevation + get_Parameter(BuiltInParameter.ROOF_LEVEL_OFFSET_PARAM).AsDouble(), Thickness); }
    }

    public class Family : Element
    {
        internal readonly List<ElementId> symbolIds = new List<ElementId>();
        public Family(Document document, string name, BuiltInCategory category) : base(document) { Name = name; FamilyCategory = document.Settings.Categories.get_Item(category); }
        public Category FamilyCategory { get; set; }
        public ElementId FamilyCategoryId => FamilyCategory.Id;
        public ISet<ElementId> GetFamilySymbolIds() => new HashSet<ElementId>(symbolIds);
    }

    /// <summary>
    /// A family document's types (at first one, named after the document), each with its values of the family's
    /// parameters; Set writes the current type's. The template is not read, so it defines no parameter.
    /// </summary>
    public class FamilyManager
    {
        readonly List<FamilyParameter> parameters = new List<FamilyParameter>();
        internal FamilyManager(string name) { CurrentType = new FamilyType(name); Types.Append(CurrentType); }
        public FamilyTypeSet Types { get; } = new FamilyTypeSet();
        public FamilyType CurrentType { get; set; }
        public FamilyParameter get_Parameter(string name) => parameters.FirstOrDefault(p => p.Definition.Name == name);
        public void Set(FamilyParameter familyParameter, int value) => Put(familyParameter, value);
        public void Set(FamilyParameter familyParameter, double value) => Put(familyParameter, value);
        public void Set(FamilyParameter familyParameter, string value) => Put(familyParameter, value);
        void Put(FamilyParameter familyParameter, object value) => CurrentType.values[familyParameter ?? throw new ArgumentNullException(nameof(familyParameter))] = value;
    }

    public class FamilyParameter
    {
        public Definition Definition { get; }
    }

    public class FamilyType
    {
        internal readonly Dictionary<FamilyParameter, object> values = new Dictionary<FamilyParameter, object>();
        internal FamilyType(string name) { Name = name; }
        public string Name { get; }
    }

    public class FamilyTypeSet : ApiArray<FamilyType> { }

    /// <summary>A type of a family, sized by its width and height parameters (a box as deep as it is wide).</summary>
    public class FamilySymbol : ElementType
    {
        double width, height;

        public FamilySymbol(Family family, string name, double width, double height) : base(family.Document, name)
        {
            Family = family; this.width = width; this.height = height; Category = family.FamilyCategory;
            family.symbolIds.Add(Id);
            Add(BuiltInParameter.FAMILY_WIDTH_PARAM, () => this.width, v => this.width = (double)v);
            Add(BuiltInParameter.FAMILY_HEIGHT_PARAM, () => this.height, v => this.height = (double)v);
            if (family.FamilyCategoryId == new ElementId(BuiltInCategory.OST_Doors))
            {
                Add(BuiltInParameter.DOOR_WIDTH, () => this.width, v => this.width = (double)v);
                Add(BuiltInParameter.DOOR_HEIGHT, () => this.height, v => this.height = (double)v);
            }
        }

        public Family Family { get; }
        public bool IsActive { get; private set; } = true;
        /// <summary>
        /// IsActive starts true and nothing clears it, so Activate changes nothing here; in Revit a
        /// symbol not yet placed can be inactive and must be activated before its instances are
        /// placed.
        /// </summary>
        public void Activate() => IsActive = true;
        internal double Width => width;
        internal double Height => height;
        internal static IEnumerable<Solid> Box(XYZ p, XYZ hand, XYZ facing, double w, double d, double h)
        {
            if (w <= 0 || d <= 0 || h <= 0) yield break;
            XYZ x = hand * (w / 2), y = facing * (d / 2);
            yield return Solid.Prism(new[] { p - x - y, p + x - y, p + x + y, p - x + y }, h);
        }

        internal override IEnumerable<Solid> Solids() => Box(XYZ.Zero, XYZ.BasisX, XYZ.BasisY, width, width, height);
    }

    public class Instance : Element
    {
        protected Instance(Document document) : base(document) { }
    }

    public class FamilyInstance : Instance
    {
        FamilySymbol symbol;
        bool facingFlipped;

        internal FamilyInstance(Document document, XYZ location, FamilySymbol symbol, Element host, Level level, StructuralType structuralType) : base(document)
        {
            this.symbol = symbol; Host = host; StructuralType = structuralType; Category = symbol.Category;
            LevelId = level?.Id ?? host?.LevelId ?? ElementId.InvalidElementId;
            if (host is Wall wall) location = wall.At(wall.Along(location), 0, location.Z);
            Location = new LocationPoint(this, location);
            foreach (var id in new[] { BuiltInParameter.INSTANCE_ELEVATION_PARAM, BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM, BuiltInParameter.LEVEL_PARAM_OFFSET })
                Add(id, () => Point.Z - LevelElevation, v => Point = new XYZ(Point.X, Point.Y, LevelElevation + (double)v));
            Add(BuiltInParameter.INSTANCE_HEAD_HEIGHT_PARAM, () => Point.Z - LevelElevation + Height);
            Add(BuiltInParameter.FAMILY_LEVEL_PARAM, StorageType.ElementId, null, null, () => LevelId, v => LevelId = (ElementId)v);
            // A beam has a length, a column its base and top offsets; other instances have neither
            if (structuralType == StructuralType.Beam)
                Add(BuiltInParameter.INSTANCE_LENGTH_PARAM, symbol.Width);
            if (structuralType == StructuralType.Column)
            {
                Add(BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM, 0.0);
                Add(BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM, 0.0);
            }
        }

        XYZ Point { get => ((LocationPoint)Location).Point; set => ((LocationPoint)Location).Point = value; }
        public FamilySymbol Symbol { get => symbol; set { symbol = value; Changed(); } }
        public override ElementId GetTypeId() => symbol.Id;
        public Element Host { get; }
        public StructuralType StructuralType { get; }

        public double HostParameter
        {
            get
            {
                if (!(Host?.Location is LocationCurve lc)) return 0;
                XYZ a = lc.Curve.GetEndPoint(0), d = (lc.Curve.GetEndPoint(1) - a).Normalize();
                return (Point - a).DotProduct(d) + lc.Curve.GetEndParameter(0);
            }
        }

        XYZ BaseFacing => Host is Wall w ? w.Orientation : new XYZ(-Math.Sin(((LocationPoint)Location).Rotation), Math.Cos(((LocationPoint)Location).Rotation), 0);
        public XYZ FacingOrientation => facingFlipped ? BaseFacing.Negate() : BaseFacing;
        public XYZ HandOrientation => BaseFacing.CrossProduct(XYZ.BasisZ);
        public bool FacingFlipped => facingFlipped;
        /// <summary>Hand, facing and up at the point, turned about the X axis by the instance's inclination.</summary>
        public Transform GetTransform()
        {
            var t = Transform.CreateRotation(XYZ.BasisX, ((LocationPoint)Location).Tilt).Multiply(new Transform { BasisX = HandOrientation, BasisY = FacingOrientation });
            t.Origin = Point;
            return t;
        }
        public bool flipFacing() { facingFlipped = !facingFlipped; Changed(); return true; }
        internal double Width => symbol.Width;
        internal double Height => symbol.Height;
        /// <summary>A box at the location point; in a wall as deep as the wall.</summary>
        internal override IEnumerable<Solid> Solids() => FamilySymbol.Box(Point, HandOrientation, FacingOrientation, Width, Host is Wall w ? w.Width : Width, Height);
    }

    /// <summary>A rectangular opening through its host wall between two corners, or one of a profile through its host floor.</summary>
    public class Opening : Element
    {
        List<XYZ> rect;
        internal Opening(Document document, Wall wall, XYZ start, XYZ end) : base(document) { Host = wall; rect = new List<XYZ> { start, end }; LevelId = wall.LevelId; Name = "Opening"; Categorize(BuiltInCategory.OST_SWallRectOpening); }
        internal Opening(Document document, Element host, CurveArray profile) : base(document)
        {
            Host = host; Profile = CurveLoop.Create(profile.ToList()); LevelId = host.LevelId; Name = "Opening"; Categorize(BuiltInCategory.OST_FloorOpening);
            var box = BoundingBoxXYZ.Of(Profile.Points);
            rect = new List<XYZ> { box.Min, box.Max };
        }
        public Element Host { get; }
        /// <summary>The profile of an opening in a floor (null in a wall).</summary>
        internal CurveLoop Profile { get; }
        public IList<XYZ> BoundaryRect => rect.ToList();
        public bool IsRectBoundary => Profile == null;
        internal void Move(Func<XYZ, XYZ> map) { rect = rect.Select(map).ToList(); Changed(); }

        internal override IEnumerable<Solid> Solids()
        {
            if (Profile != null)
            {
                var box = Host.get_BoundingBox(null);
                yield return Solid.Prism(Profile.Points.Select(p => new XYZ(p.X, p.Y, box.Min.Z)).ToList(), box.Max.Z - box.Min.Z);
                yield break;
            }
            var wall = (Wall)Host;
            double[] s = wall.Span(this);
            double w = wall.Width / 2;
            yield return Solid.Prism(new[] { wall.At(s[0], -w, s[2]), wall.At(s[1], -w, s[2]), wall.At(s[1], w, s[2]), wall.At(s[0], w, s[2]) }, s[3] - s[2]);
        }
    }

    public class BeamSystem : Element
    {
        internal BeamSystem(Document document) : base(document) { }
        public XYZ Direction { get; set; } = XYZ.BasisX;
    }

    public class Color
    {
        public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
    }

    public class OverrideGraphicSettings
    {
        public OverrideGraphicSettings() { }
        public OverrideGraphicSettings(OverrideGraphicSettings other) { ProjectionLineColor = other.ProjectionLineColor; }
        public Color ProjectionLineColor { get; private set; }
        public OverrideGraphicSettings SetProjectionLineColor(Color color) { ProjectionLineColor = color; return this; }
    }

    public class View : Element
    {
        readonly Dictionary<ElementId, OverrideGraphicSettings> overrides = new Dictionary<ElementId, OverrideGraphicSettings>();
        internal View(Document document, string name) : base(document) { Name = name; Categorize(BuiltInCategory.OST_Views); }
        public XYZ ViewDirection { get; set; } = XYZ.BasisZ;
        public OverrideGraphicSettings GetElementOverrides(ElementId elementId) => new OverrideGraphicSettings(overrides.TryGetValue(elementId, out var o) ? o : new OverrideGraphicSettings());
        public void SetElementOverrides(ElementId elementId, OverrideGraphicSettings overrideGraphicSettings) => overrides[elementId] = new OverrideGraphicSettings(overrideGraphicSettings);
    }

    public class ViewSchedule : View
    {
        ViewSchedule(Document document) : base(document, "Schedule") { }
    }

    public class SketchPlane : Element
    {
        SketchPlane(Document document) : base(document) { }
        /// <summary>
        /// The plane is ignored and kept nowhere; a Revit sketch plane lies in the plane it was
        /// created from.
        /// </summary>
        public static SketchPlane Create(Document document, Plane plane) => new SketchPlane(document);
    }

    public class CurveElement : Element
    {
        internal CurveElement(Document document, Curve curve, SketchPlane sketchPlane) : base(document) { GeometryCurve = curve; SketchPlane = sketchPlane; Categorize(BuiltInCategory.OST_Lines); }
        public Curve GeometryCurve { get; }
        public SketchPlane SketchPlane { get; }
    }

    public class ModelCurve : CurveElement
    {
        internal ModelCurve(Document document, Curve curve, SketchPlane sketchPlane) : base(document, curve, sketchPlane) { }
    }

    public class Group : Element
    {
        readonly List<ElementId> members;
        internal Group(Document document, ICollection<ElementId> members) : base(document)
        {
            this.members = members.ToList(); Categorize(BuiltInCategory.OST_IOSModelGroups);
            foreach (var id in members) document.GetElement(id).GroupId = Id;
        }

        public IList<ElementId> GetMemberIds() => members.ToList();
    }

    public enum HorizontalAlign { Left, Center, Right }

    public class GenericForm : Element
    {
        internal GenericForm(Document document) : base(document) { Categorize(BuiltInCategory.OST_GenericModel); Add(BuiltInParameter.MATERIAL_ID_PARAM, StorageType.ElementId, null); }
        public Category Subcategory { get; set; }
    }

    public class Extrusion : GenericForm
    {
        internal Extrusion(Document document, CurveArrArray profile, double end) : base(document) { Profile = profile; EndOffset = end; }
        public CurveArrArray Profile { get; }
        public double StartOffset { get; set; }
        public double EndOffset { get; set; }
    }

    public class ModelText : GenericForm
    {
        internal ModelText(Document document, string text) : base(document) { Text = text; }
        public string Text { get; set; }
    }

    public class ModelTextType : ElementType
    {
        ModelTextType(Document document) : base(document, "") { }
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { NonStructural, Beam, Brace, Column, Footing, UnknownFraming }
}
