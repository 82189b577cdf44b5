/*
 * Geometry exchange types for the core: points form paths, paths form faces with holes, and faces
 * form shapes. Each container copies what it is handed, so a caller may dispose its own path, face
 * or shape at once without emptying the stored one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelroBex.SolveriaGeometry
{
    public class Point3D
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Point3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    public class Path3D : IDisposable
    {
        internal readonly List<Point3D> Points = new List<Point3D>();

        public void Append(Point3D point) { Points.Add(point); }

        internal Path3D Copy()
        {
            Path3D copy = new Path3D();
            // Copies the list only; the Point3D objects are shared, so moving a point of the
            // original also moves it in the copy.
            copy.Points.AddRange(Points);
            return copy;
        }

        public void Dispose() { Points.Clear(); }
    }

    // A face: outline and holes are copies, as callers dispose their paths right after handing them over.
    public class Poly3D : IDisposable
    {
        internal Point3D Normal;
        internal Path3D OutlinePath = new Path3D();
        internal readonly List<Path3D> Holes = new List<Path3D>();

        public Point3D NormalVector { set { Normal = value; } }

        public Path3D Outline { set { OutlinePath = value.Copy(); } }

        public void AppendHole(Path3D hole) { Holes.Add(hole.Copy()); }

        internal Poly3D Copy()
        {
            // The normal vector is shared by reference, while the outline and holes get their own
            // lists.
            Poly3D copy = new Poly3D { Normal = Normal, OutlinePath = OutlinePath.Copy() };
            copy.Holes.AddRange(Holes.Select(h => h.Copy()));
            return copy;
        }

        public void Dispose()
        {
            OutlinePath.Dispose();
            Holes.Clear();
        }
    }

    public class Shape3D : IDisposable
    {
        internal readonly List<Poly3D> Faces = new List<Poly3D>();

        /// <summary>
        /// The copy goes face, then outline and holes, then point lists, so disposing the caller's
        /// face afterwards leaves this one intact.
        /// </summary>
        public void AddFace(Poly3D face) { Faces.Add(face.Copy()); }

        internal Shape3D Copy()
        {
            Shape3D copy = new Shape3D();
            copy.Faces.AddRange(Faces.Select(f => f.Copy()));
            return copy;
        }

        public void Dispose() { Faces.Clear(); }
    }
}
