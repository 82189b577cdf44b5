using MelroBex.Handlers.Element.Definitions;
using MelroBex.SolveriaGeometry;
using System;

namespace MelroBex.Handlers
{
    // Sub-objects of an element info: each wraps the core's handle and hands its content to the core.
    public class TElementPlacement
    {
        readonly IntPtr intPtr;

        internal TElementPlacement(IntPtr intPtr) { this.intPtr = intPtr; }

        public void AppendRelation(TRelation relation) { NativeIterface.ElementPlacement_AppendRelation(intPtr, relation); }
    }

    public class TObjectParameters
    {
        readonly IntPtr intPtr;

        internal TObjectParameters(IntPtr intPtr) { this.intPtr = intPtr; }

        public void AddParameter(string name, string value) { NativeIterface.ObjectParameters_AddParameter(intPtr, name, TLibraryParameterType.String, value); }

        public void AddParameter(string name, double value) { NativeIterface.ObjectParameters_AddParameter(intPtr, name, TLibraryParameterType.Numeric, value); }

        public void AddParameter(string name, int value) { NativeIterface.ObjectParameters_AddParameter(intPtr, name, TLibraryParameterType.Numeric, value); }
    }

    public class TCompositeQuantities
    {
        readonly IntPtr intPtr;

        internal TCompositeQuantities(IntPtr intPtr) { this.intPtr = intPtr; }

        public void AddLayer(TLayerQuantity layer) { NativeIterface.CompositeQuantities_AddLayer(intPtr, layer); }
    }

    public class TGeometry
    {
        readonly IntPtr intPtr;

        internal TGeometry(IntPtr intPtr) { this.intPtr = intPtr; }

        public Point3D OutlineNormal { set { NativeIterface.Geometry_SetOutlineNormal(intPtr, value); } }

        // The core keeps its own copy: callers dispose the shape right after.
        public void AddShape(Shape3D shape) { NativeIterface.Geometry_AddShape(intPtr, shape.Copy()); }
    }

    // 001's handlers take and keep one; nothing calls a member of it.
    public class AttributeHandler
    {
    }
}
