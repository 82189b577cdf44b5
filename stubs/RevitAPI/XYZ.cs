// Stand-in for Revit (Autodesk.Revit.DB): plain in-memory geometry (points, transforms, lines, loops, planar solids).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public XYZ() { }
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public double this[int i] => i == 0 ? X : i == 1 ? Y : Z;
        public static XYZ Zero => new XYZ();
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);
        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator -(XYZ a) => a.Negate();
        public static XYZ operator *(XYZ a, double d) => new XYZ(a.X * d, a.Y * d, a.Z * d);
        public static XYZ operator *(double d, XYZ a) => a * d;
        public static XYZ operator /(XYZ a, double d) => new XYZ(a.X / d, a.Y / d, a.Z / d);
        public XYZ Negate() => new XYZ(-X, -Y, -Z);
        public double GetLength() => Math.Sqrt(DotProduct(this));
        public XYZ Normalize() { double l = GetLength(); return l == 0 ? new XYZ() : this / l; }
        public double DotProduct(XYZ o) => X * o.X + Y * o.Y + Z * o.Z;
        public XYZ CrossProduct(XYZ o) => new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
        public double DistanceTo(XYZ o) => (this - o).GetLength();
        public bool IsAlmostEqualTo(XYZ o) => IsAlmostEqualTo(o, 1e-9);
        public bool IsAlmostEqualTo(XYZ o, double tolerance) => DistanceTo(o) <= tolerance;

        public double AngleOnPlaneTo(XYZ right, XYZ normal)
        {
            XYZ n = normal.Normalize(), a = this - n * DotProduct(n), b = right - n * right.DotProduct(n);
            double angle = Math.Atan2(n.DotProduct(a.CrossProduct(b)), a.DotProduct(b));
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.#########}, {1:0.#########}, {2:0.#########})", X, Y, Z);
    }

    public class UV
    {
        public UV() { }
        public UV(double u, double v) { U = u; V = v; }
        public double U { get; }
        public double V { get; }
    }

    public class Transform
    {
        public XYZ Origin { get; set; } = XYZ.Zero;
        public XYZ BasisX { get; set; } = XYZ.BasisX;
        public XYZ BasisY { get; set; } = XYZ.BasisY;
        public XYZ BasisZ { get; set; } = XYZ.BasisZ;
        public static Transform Identity => new Transform();
        public static Transform CreateTranslation(XYZ vector) => new Transform { Origin = vector };
        public static Transform CreateRotation(XYZ axis, double angle) => CreateRotationAtPoint(axis, angle, XYZ.Zero);

        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ origin)
        {
            XYZ k = axis.Normalize();
            XYZ Rot(XYZ v) => v * Math.Cos(angle) + k.CrossProduct(v) * Math.Sin(angle) + k * k.DotProduct(v) * (1 - Math.Cos(angle));
            var t = new Transform { BasisX = Rot(XYZ.BasisX), BasisY = Rot(XYZ.BasisY), BasisZ = Rot(XYZ.BasisZ) };
            t.Origin = origin - t.OfVector(origin);
            return t;
        }

        public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;
        public XYZ OfPoint(XYZ p) => Origin + OfVector(p);
        public Transform Multiply(Transform right) => new Transform { BasisX = OfVector(right.BasisX), BasisY = OfVector(right.BasisY), BasisZ = OfVector(right.BasisZ), Origin = OfPoint(right.Origin) };
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; } = XYZ.Zero;
        public XYZ Max { get; set; } = XYZ.Zero;

        internal static BoundingBoxXYZ Of(IEnumerable<XYZ> points)
        {
            double[] lo = { double.MaxValue, double.MaxValue, double.MaxValue }, hi = { double.MinValue, double.MinValue, double.MinValue };
            foreach (var p in points)
                for (int i = 0; i < 3; i++) { lo[i] = Math.Min(lo[i], p[i]); hi[i] = Math.Max(hi[i], p[i]); }
            return new BoundingBoxXYZ { Min = new XYZ(lo[0], lo[1], lo[2]), Max = new XYZ(hi[0], hi[1], hi[2]) };
        }
    }

    public abstract class GeometryObject { }

    public abstract class Curve : GeometryObject
    {
        public abstract XYZ GetEndPoint(int index);
        public abstract double GetEndParameter(int index);
        public abstract XYZ Evaluate(double parameter, bool normalized);
        public abstract double Length { get; }
        public abstract bool IsBound { get; }
        public abstract Curve CreateTransformed(Transform transform);
    }

    public class Line : Curve
    {
        XYZ origin, direction;
        double length;
        bool bound;
        public XYZ Origin => origin;
        public XYZ Direction => direction;

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            double l = endpoint1.DistanceTo(endpoint2);
            if (l < 0.00256026) throw new Exceptions.ArgumentsInconsistentException("Curve length is too small for Revit's tolerance.");
            return new Line { origin = endpoint1, direction = (endpoint2 - endpoint1) / l, length = l, bound = true };
        }

        public static Line CreateUnbound(XYZ origin, XYZ direction) => new Line { origin = origin, direction = direction.Normalize() };
        public override bool IsBound => bound;
        public override double Length => bound ? length : double.PositiveInfinity;
        public override XYZ GetEndPoint(int index) => bound ? (index == 0 ? origin : origin + direction * length) : throw new InvalidOperationException("The curve is unbound.");
        public override double GetEndParameter(int index) => index == 0 ? 0 : Length;
        public override XYZ Evaluate(double parameter, bool normalized) => origin + direction * (normalized && bound ? parameter * length : parameter);
        public override Curve CreateTransformed(Transform t) => bound ? CreateBound(t.OfPoint(GetEndPoint(0)), t.OfPoint(GetEndPoint(1))) : CreateUnbound(t.OfPoint(origin), t.OfVector(direction));
    }

    public class CurveLoop : IEnumerable<Curve>
    {
        readonly List<Curve> curves = new List<Curve>();
        public static CurveLoop Create(IList<Curve> curves) { var loop = new CurveLoop(); foreach (var c in curves) loop.Append(c); return loop; }
        /// <summary>Each curve must start where the one before ends, as in Revit.</summary>
        public void Append(Curve curve)
        {
            if (curves.Count > 0 && !curves[curves.Count - 1].GetEndPoint(1).IsAlmostEqualTo(curve.GetEndPoint(0))) throw new ArgumentException("The curve is not contiguous with the curve loop.");
            curves.Add(curve);
        }
        public double GetExactLength() => curves.Sum(c => c.Length);
        public bool IsCounterclockwise(XYZ normal) => Newell(Points).DotProduct(normal) > 0;

        public Plane GetPlane()
        {
            var p = Points;
            XYZ x = (p[1] - p[0]).Normalize(), n = Newell(p).Normalize();
            return Plane.CreateByOriginAndBasis(p[0], x, n.CrossProduct(x));
        }

        internal List<XYZ> Points => curves.Select(c => c.GetEndPoint(0)).ToList();

        internal static CurveLoop OfPoints(IList<XYZ> p) => Create(p.Select((q, i) => (Curve)Line.CreateBound(q, p[(i + 1) % p.Count])).ToList());

        /// <summary>Newell's vector: normal times twice the signed area of a polygon.</summary>
        internal static XYZ Newell(IList<XYZ> p)
        {
            XYZ n = XYZ.Zero;
            for (int i = 0; i < p.Count; i++) n += p[i].CrossProduct(p[(i + 1) % p.Count]);
            return n;
        }

        public IEnumerator<Curve> GetEnumerator() => curves.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Plane : GeometryObject
    {
        public XYZ Origin { get; private set; }
        public XYZ XVec { get; private set; }
        public XYZ YVec { get; private set; }
        public XYZ Normal { get; private set; }
        public static Plane CreateByOriginAndBasis(XYZ origin, XYZ basisX, XYZ basisY) => new Plane { Origin = origin, XVec = basisX, YVec = basisY, Normal = basisX.CrossProduct(basisY).Normalize() };
    }

    public class Options
    {
        public bool ComputeReferences { get; set; }
        public bool IncludeNonVisibleObjects { get; set; }
    }

    /// <summary>A reference to the face with the given index of an element's solid.</summary>
    public class Reference
    {
        internal Reference(Element element, int faceIndex) { ElementId = element.Id; FaceIndex = faceIndex; }
        public ElementId ElementId { get; }
        internal int FaceIndex { get; }
    }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        readonly List<GeometryObject> objects;
        internal GeometryElement(IEnumerable<GeometryObject> objects) { this.objects = objects.ToList(); }
        public GeometryElement GetTransformed(Transform transform) => new GeometryElement(objects.Select(o => o is Solid s ? s.Transformed(transform) : o));
        public BoundingBoxXYZ GetBoundingBox() => BoundingBoxXYZ.Of(objects.OfType<Solid>().SelectMany(s => s.Vertices));
        public IEnumerator<GeometryObject> GetEnumerator() => objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class GeometryInstance : GeometryObject
    {
        internal GeometryInstance(GeometryElement symbolGeometry, Transform transform) { SymbolGeometry = symbolGeometry; Transform = transform; }
        public GeometryElement SymbolGeometry { get; }
        public Transform Transform { get; }
        /// <summary>
        /// The stub applies only the given transform to the symbol geometry and ignores this
        /// instance's own Transform, unlike Revit, whose instance geometry already includes the
        /// instance transform.
        /// </summary>
        public GeometryElement GetInstanceGeometry(Transform transform) => SymbolGeometry.GetTransformed(transform);
    }

    public class FaceArray : IEnumerable<Face>
    {
        readonly List<Face> items;
        internal FaceArray(List<Face> items) { this.items = items; }
        public Face this[int index] => items[index];
        public IEnumerator<Face> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Solid : GeometryObject
    {
        readonly List<Face> faces;
        internal Solid(List<Face> faces) { this.faces = faces; }
        public FaceArray Faces => new FaceArray(faces);
        internal IEnumerable<XYZ> Vertices => faces.SelectMany(f => f.Loops.SelectMany(l => l.Points));
        internal Solid Transformed(Transform t) => new Solid(faces.Select(f => (Face)((PlanarFace)f).Transformed(t)).ToList());

        /// <summary>Prism over a horizontal polygon, raised by height: faces bottom, top, then one side per edge (edge i from point i).</summary>
        internal static Solid Prism(IList<XYZ> polygon, double height)
        {
            var p = CurveLoop.Newell(polygon).Z < 0 ? polygon.Reverse().ToList() : polygon.ToList();
            var up = new XYZ(0, 0, height);
            var faces = new List<Face> { new PlanarFace(-XYZ.BasisZ, p), new PlanarFace(XYZ.BasisZ, p.Select(q => q + up).ToList()) };
            for (int i = 0; i < p.Count; i++)
            {
                XYZ a = p[i], b = p[(i + 1) % p.Count];
                faces.Add(new PlanarFace((b - a).CrossProduct(XYZ.BasisZ).Normalize(), new List<XYZ> { a, b, b + up, a + up }));
            }
            for (int i = 0; i < faces.Count; i++) faces[i].Index = i;
            return new Solid(faces);
        }
    }

    public abstract class Face : GeometryObject
    {
        internal readonly List<CurveLoop> Loops = new List<CurveLoop>();
        internal int Index;
        public abstract XYZ ComputeNormal(UV point);
        /// <summary>The outer loop counterclockwise about the normal, the holes clockwise.</summary>
        public IList<CurveLoop> GetEdgesAsCurveLoops() => Loops.ToList();
        public double Area => Loops.Sum(l => CurveLoop.Newell(l.Points).DotProduct(ComputeNormal(new UV())) / 2);
    }

    public class PlanarFace : Face
    {
        internal PlanarFace(XYZ normal, IList<XYZ> outline)
        {
            FaceNormal = normal;
            Loops.Add(CurveLoop.OfPoints(CurveLoop.Newell(outline).DotProduct(normal) < 0 ? outline.Reverse().ToList() : outline));
        }

        public XYZ FaceNormal { get; }
        /// <summary>The point of the face's plane nearest to the project origin.</summary>
        public XYZ Origin => FaceNormal * FaceNormal.DotProduct(Loops[0].Points[0]);
        public override XYZ ComputeNormal(UV point) => FaceNormal;
        internal void AddHole(IList<XYZ> hole) => Loops.Add(CurveLoop.OfPoints(CurveLoop.Newell(hole).DotProduct(FaceNormal) > 0 ? hole.Reverse().ToList() : hole));

        internal PlanarFace Transformed(Transform t)
        {
            var face = new PlanarFace(t.OfVector(FaceNormal), Loops[0].Points.Select(t.OfPoint).ToList()) { Index = Index };
            foreach (var hole in Loops.Skip(1)) face.AddHole(hole.Points.Select(t.OfPoint).ToList());
            return face;
        }
    }

    public class ForgeTypeId
    {
        /// <summary>
        /// TypeId here is a bare name, unlike Revit, whose identifiers carry a schema prefix.
        /// </summary>
        internal ForgeTypeId(string typeId, double factor) { TypeId = typeId; Factor = factor; }
        public string TypeId { get; }
        internal double Factor { get; }
        public override bool Equals(object obj) => obj is ForgeTypeId o && o.TypeId == TypeId;
        public override int GetHashCode() => TypeId.GetHashCode();
        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
    }

    public static class UnitTypeId
    {
        public static ForgeTypeId Meters { get; } = new ForgeTypeId("meters", 1 / 0.3048);
        public static ForgeTypeId SquareMeters { get; } = new ForgeTypeId("squareMeters", 1 / (0.3048 * 0.3048));
        public static ForgeTypeId CubicMeters { get; } = new ForgeTypeId("cubicMeters", 1 / (0.3048 * 0.3048 * 0.3048));
    }

    public static class SpecTypeId
    {
        public static ForgeTypeId Length { get; } = new ForgeTypeId("length", 1);
        public static ForgeTypeId Area { get; } = new ForgeTypeId("area", 1);
        public static ForgeTypeId Volume { get; } = new ForgeTypeId("volume", 1);
        public static ForgeTypeId Number { get; } = new ForgeTypeId("number", 1);
    }

    public static class UnitUtils
    {
        /// <summary>
        /// A SpecTypeId has factor 1 in this stub, so passing one converts nothing, unlike Revit,
        /// which accepts only unit identifiers here and throws for a spec.
        /// </summary>
        public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) => value / unitTypeId.Factor;
        public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId) => value * unitTypeId.Factor;
    }

    /// <summary>The host's plain lists (CurveArray, ElementArray, ...).</summary>
    public class ApiArray<T> : IEnumerable<T>
    {
        readonly List<T> items = new List<T>();
        public void Append(T item) => items.Add(item);
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public T this[int index] => items[index];
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CurveArray : ApiArray<Curve> { }
    public class CurveArrArray : ApiArray<CurveArray> { }
    public class ElementArray : ApiArray<Element> { }
    public class ModelCurveArray : ApiArray<ModelCurve> { }
    public class ElementSet : ApiArray<Element> { }

    public enum ShellLayerType { Exterior, Interior }

    public static class HostObjectUtils
    {
        /// <summary>References to the exterior or interior side face of a wall; other hosts are refused.</summary>
        public static IList<Reference> GetSideFaces(HostObject hostObject, ShellLayerType side) => hostObject is Wall ? new List<Reference> { new Reference(hostObject, hostObject.SideFaceIndex(side)) } : throw new ArgumentException("The host object is not a wall.");
        /// <summary>References to the top face of a floor or roof.</summary>
        public static IList<Reference> GetTopFaces(HostObject hostObject) => new List<Reference> { new Reference(hostObject, hostObject.SideFaceIndex(ShellLayerType.Exterior)) };
        /// <summary>References to the bottom face of a floor or roof.</summary>
        public static IList<Reference> GetBottomFaces(HostObject hostObject) => new List<Reference> { new Reference(hostObject, hostObject.SideFaceIndex(ShellLayerType.Interior)) };
    }
}

namespace Autodesk.Revit.DB.IFC
{
    public static class ExporterIFCUtils
    {
        /// <summary>Groups each outer loop with the loops directly inside it (outer loops are inside an even number of loops).</summary>
        public static IList<IList<CurveLoop>> SortCurveLoops(IList<CurveLoop> loops)
        {
            var n = CurveLoop.Newell(loops[0].Points).Normalize();
            XYZ u = (Math.Abs(n.Z) < 0.9 ? XYZ.BasisZ : XYZ.BasisX).CrossProduct(n).Normalize(), v = n.CrossProduct(u);
            bool Inside(CurveLoop inner, CurveLoop outer)
            {
                if (inner == outer) return false;
                XYZ q = inner.Points[0];
                var p = outer.Points;
                bool c = false;
                for (int i = 0, j = p.Count - 1; i < p.Count; j = i++)
                {
                    double yi = p[i].DotProduct(v), yj = p[j].DotProduct(v), xi = p[i].DotProduct(u), xj = p[j].DotProduct(u), x = q.DotProduct(u), y = q.DotProduct(v);
                    if ((yi > y) != (yj > y) && x < (xj - xi) * (y - yi) / (yj - yi) + xi) c = !c;
                }
                return c;
            }
            var depth = loops.ToDictionary(l => l, l => loops.Count(o => Inside(l, o)));
            var result = new List<IList<CurveLoop>>();
            foreach (var outer in loops.Where(l => depth[l] % 2 == 0))
                result.Add(new List<CurveLoop> { outer }.Concat(loops.Where(l => depth[l] == depth[outer] + 1 && Inside(l, outer))).ToList());
            return result;
        }
    }
}
