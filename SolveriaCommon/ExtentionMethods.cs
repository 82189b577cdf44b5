using Autodesk.Revit.DB;
using MelroBex.Handlers;
using MelroBex.SolveriaGeometry;
using MelroBex.UserData;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Solveria.Common
{
    /// <summary>
    /// Conversions between Revit and MelroBex values, and quantities of Revit elements in metric units
    /// </summary>
    public static class ExtentionMethods
    {
        /// <summary>
        /// Revit element id from its text id (the invalid id when the text is no integer)
        /// </summary>
        public static ElementId ElementId(this TStringId id)
        {
            if (int.TryParse(id.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
            {
                return new ElementId(value);
            }
            return Autodesk.Revit.DB.ElementId.InvalidElementId;
        }

        /// <summary>
        /// Point in Revit's internal units (feet)
        /// </summary>
        public static Point3D ToPoint3D(this XYZ point)
        {
            return new Point3D(point.X, point.Y, point.Z);
        }

        /// <summary>
        /// Point in metres
        /// </summary>
        public static Point3D ToMetricPoint3D(this XYZ point)
        {
            return new Point3D(ToMeters(point.X), ToMeters(point.Y), ToMeters(point.Z));
        }

        /// <summary>
        /// Revit point (feet) from a point in metres
        /// </summary>
        public static XYZ ToInternalXYZ(this Point3D point)
        {
            return new XYZ(UnitUtils.ConvertToInternalUnits(point.X, UnitTypeId.Meters), UnitUtils.ConvertToInternalUnits(point.Y, UnitTypeId.Meters), UnitUtils.ConvertToInternalUnits(point.Z, UnitTypeId.Meters));
        }

        /// <summary>
        /// Value of a double parameter in metric units: lengths in metres, areas in m2, volumes in m3, others as stored
        /// </summary>
        public static double BT_AsDouble(this Parameter parameter)
        {
            ForgeTypeId spec = parameter.Definition.GetDataType();
            if (spec == SpecTypeId.Length)
            {
                return ToMeters(parameter.AsDouble());
            }
            if (spec == SpecTypeId.Area)
            {
                return Utils.CovertToM2(parameter.AsDouble());
            }
            if (spec == SpecTypeId.Volume)
            {
                return Utils.CovertToM3(parameter.AsDouble());
            }
            return parameter.AsDouble();
        }

        /// <summary>
        /// Area of the host object without its openings, in m2
        /// </summary>
        public static double BT_NetArea(this HostObject hostObject)
        {
            return Utils.CovertToM2(hostObject.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble());
        }

        /// <summary>
        /// Volume of the host object without its openings, in m3
        /// </summary>
        public static double BT_NetVolume(this HostObject hostObject)
        {
            return Utils.CovertToM3(hostObject.get_Parameter(BuiltInParameter.HOST_VOLUME_COMPUTED).AsDouble());
        }

        /// <summary>
        /// Area (m2) and volume (m3) of the host object with its openings filled: the outlines of its exterior face
        /// </summary>
        public static double[] BT_GrossAreaVolume(this HostObject hostObject)
        {
            Face face = ExteriorFace(hostObject);
            XYZ normal = face.ComputeNormal(new UV(0, 0));
            double area = face.GetEdgesAsCurveLoops().Where(loop => loop.IsCounterclockwise(normal)).Sum(loop => LoopArea(loop, normal));
            return new[] { Utils.CovertToM2(area), Utils.CovertToM3(area * Thickness(hostObject)) };
        }

        /// <summary>
        /// Perimeter of the host object in metres: its computed perimeter, else the length of its exterior face's outlines
        /// </summary>
        public static double BT_Perimeter(this HostObject hostObject)
        {
            Parameter perimeter = hostObject.get_Parameter(BuiltInParameter.HOST_PERIMETER_COMPUTED);
            if (perimeter != null)
            {
                return ToMeters(perimeter.AsDouble());
            }
            Face face = ExteriorFace(hostObject);
            XYZ normal = face.ComputeNormal(new UV(0, 0));
            return ToMeters(face.GetEdgesAsCurveLoops().Where(loop => loop.IsCounterclockwise(normal)).Sum(loop => loop.Sum(curve => curve.Length)));
        }

        /// <summary>
        /// Thickness of the host object (its type's layers) in metres
        /// </summary>
        public static double BT_Thickness(this HostObject hostObject)
        {
            return ToMeters(Thickness(hostObject));
        }

        /// <summary>
        /// Box of the hole the insert (family instance or opening) cuts in its host, in the given transform (null: as it is);
        /// its Min.X is double.MaxValue when the insert cuts no hole; an element without a host gives its own box
        /// </summary>
        public static BoundingBoxXYZ BT_GetCutHoleBoundary(this Element element, Transform transform)
        {
            Element host = (element as FamilyInstance)?.Host ?? (element as Opening)?.Host;
            BoundingBoxXYZ insertBox = element.get_BoundingBox(null);
            List<XYZ> points = new List<XYZ>();
            if (host == null && insertBox != null)
            {
                points.AddRange(from x in new[] { insertBox.Min.X, insertBox.Max.X }
                                from y in new[] { insertBox.Min.Y, insertBox.Max.Y }
                                from z in new[] { insertBox.Min.Z, insertBox.Max.Z }
                                select new XYZ(x, y, z));
            }
            else if (insertBox != null)
            {
                foreach (Solid solid in host.get_Geometry(new Options()).OfType<Solid>())
                {
                    foreach (Face face in solid.Faces)
                    {
                        foreach (CurveLoop loop in face.GetEdgesAsCurveLoops().Where(loop => !loop.IsCounterclockwise(face.ComputeNormal(new UV(0, 0)))))
                        {
                            List<XYZ> loopPoints = loop.Select(curve => curve.GetEndPoint(0)).ToList();
                            if (loopPoints.All(point => IsInside(insertBox, point)))
                            {
                                points.AddRange(loopPoints);
                            }
                        }
                    }
                }
            }

            transform = transform ?? Transform.Identity;
            double[] min = { double.MaxValue, double.MaxValue, double.MaxValue };
            double[] max = { double.MinValue, double.MinValue, double.MinValue };
            foreach (XYZ point in points.Select(transform.OfPoint))
            {
                for (int i = 0; i < 3; i++)
                {
                    min[i] = Math.Min(min[i], point[i]);
                    max[i] = Math.Max(max[i], point[i]);
                }
            }
            return new BoundingBoxXYZ { Min = new XYZ(min[0], min[1], min[2]), Max = new XYZ(max[0], max[1], max[2]) };
        }

        /// <summary>
        /// Fills the user data from the element's Solveria user data text
        /// </summary>
        public static void BT_GetUserData(this Element element, SolveriaUserData userData)
        {
            userData.Set(new UserDataStorage(element.Document).ReadData(element));
        }

        static double ToMeters(double value)
        {
            return UnitUtils.ConvertFromInternalUnits(value, UnitTypeId.Meters);
        }

        static Face ExteriorFace(HostObject hostObject)
        {
            IList<Reference> references = hostObject is Wall ? HostObjectUtils.GetSideFaces(hostObject, ShellLayerType.Exterior) : HostObjectUtils.GetTopFaces(hostObject);
            return (Face)hostObject.GetGeometryObjectFromReference(references[0]);
        }

        static double Thickness(HostObject hostObject)
        {
            if (hostObject is Wall wall)
            {
                return wall.Width;
            }
            CompoundStructure structure = (hostObject.Document.GetElement(hostObject.GetTypeId()) as HostObjAttributes)?.GetCompoundStructure();
            return structure != null ? structure.GetWidth() : 0;
        }

        static double LoopArea(CurveLoop loop, XYZ normal)
        {
            XYZ sum = XYZ.Zero;
            foreach (Curve curve in loop)
            {
                sum += curve.GetEndPoint(0).CrossProduct(curve.GetEndPoint(1));
            }
            return Math.Abs(sum.DotProduct(normal)) / 2;
        }

        static bool IsInside(BoundingBoxXYZ box, XYZ point)
        {
            const double tolerance = 1e-6;
            for (int i = 0; i < 3; i++)
            {
                if (point[i] < box.Min[i] - tolerance || point[i] > box.Max[i] + tolerance)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
