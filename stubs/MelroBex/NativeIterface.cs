// Stand-in for the connector core's native interface (NativeIterface): each call stores into or reads from the core's
// memory (CoreMemory) by handle, so what one call stores the next reads back.
using MelroBex.Handlers;
using MelroBex.Handlers.Element;
using MelroBex.Handlers.Element.Definitions;
using MelroBex.SolveriaGeometry;
using System;
using System.Net;
using static MelroBex.CoreMemory;

namespace MelroBex
{
    internal static class NativeIterface
    {
        const string A = "attributes", P = "placement", Q = "quantities";

        internal static void ElementInfo_GetHeader(IntPtr info, out TElementInfoHeader header) => header = GetPart<TElementInfoHeader>(info, "header");
        internal static void ElementInfo_SetHeader(IntPtr info, TElementInfoHeader header) => SetPart(info, "header", header);
        internal static IntPtr ElementInfo_GetGeometry(IntPtr info) => Get<InfoRecord>(info).Geometry;
        internal static IntPtr ElementInfo_GetUserData(IntPtr info) => Get<InfoRecord>(info).UserData;

        internal static void UserData_Set(IntPtr userData, string text) => Put(userData, text);
        internal static string UserData_Get(IntPtr userData) => Get<string>(userData);
        internal static void Geometry_SetOutlineNormal(IntPtr geometry, Point3D normal) => Get<GeometryRecord>(geometry).OutlineNormal = normal;
        internal static void Geometry_AddShape(IntPtr geometry, Shape3D shape) => Get<GeometryRecord>(geometry).Shapes.Add(shape);
        internal static void ElementPlacement_AppendRelation(IntPtr placement, TRelation relation) => List(placement).Add(relation);
        internal static void ObjectParameters_AddParameter(IntPtr parameters, string name, TLibraryParameterType type, object value) =>
            List(parameters).Add(new Parameter { Name = name, Type = type, Value = value });
        internal static void CompositeQuantities_AddLayer(IntPtr quantities, TLayerQuantity layer) => List(quantities).Add(layer);

        internal static void ColumnInfo_AddAttributeSegment(IntPtr segments, TColumnSegmentAttributes segment) => List(segments).Add(segment);
        internal static void ColumnInfo_AddQuantitySegment(IntPtr segments, TColumnSegmentQuantity segment) => List(segments).Add(segment);

        internal static void HTTPRequestCallback_Completed(IntPtr callback, HttpStatusCode status, string contentType, string content) =>
            Answer(Get<RequestRecord>(callback), status, contentType, content);
        internal static void HTTPRequestCallback_Release(IntPtr callback) => Release(callback);

        internal static void DoorInfo_GetAttributes(IntPtr info, out TOpeningAttributes value) => value = GetPart<TOpeningAttributes>(info, A);
        internal static void DoorInfo_SetAttributes(IntPtr info, TOpeningAttributes value) => SetPart(info, A, value);
        internal static void DoorInfo_GetPlacement(IntPtr info, out TOpeningPlacement value) => value = GetPart<TOpeningPlacement>(info, P);
        internal static void DoorInfo_SetPlacement(IntPtr info, TOpeningPlacement value) => SetPart(info, P, value);
        internal static void DoorInfo_GetQuantities(IntPtr info, out TOpeningQuantities value) => value = GetPart<TOpeningQuantities>(info, Q);
        internal static void DoorInfo_SetQuantities(IntPtr info, TOpeningQuantities value) => SetPart(info, Q, value);

        internal static void OpeningInfo_GetAttributes(IntPtr info, out TOpeningAttributes value) => value = GetPart<TOpeningAttributes>(info, A);
        internal static void OpeningInfo_SetAttributes(IntPtr info, TOpeningAttributes value) => SetPart(info, A, value);
        internal static void OpeningInfo_GetPlacement(IntPtr info, out TOpeningPlacementStruct value) => value = GetPart<TOpeningPlacementStruct>(info, P);
        internal static void OpeningInfo_SetPlacement(IntPtr info, TOpeningPlacementStruct value) => SetPart(info, P, value);
        internal static void OpeningInfo_GetQuantities(IntPtr info, out TOpeningQuantities value) => value = GetPart<TOpeningQuantities>(info, Q);
        internal static void OpeningInfo_SetQuantities(IntPtr info, TOpeningQuantities value) => SetPart(info, Q, value);

        internal static void WallInfo_GetAttributes(IntPtr info, out TWallAttributes value) => value = GetPart<TWallAttributes>(info, A);
        internal static void WallInfo_SetAttributes(IntPtr info, TWallAttributes value) => SetPart(info, A, value);
        internal static void WallInfo_GetPlacement(IntPtr info, out TWallPlacement value) => value = GetPart<TWallPlacement>(info, P);
        internal static void WallInfo_SetPlacement(IntPtr info, TWallPlacement value) => SetPart(info, P, value);
        internal static void WallInfo_GetQuantities(IntPtr info, out TWallQuantities value) => value = GetPart<TWallQuantities>(info, Q);
        internal static void WallInfo_SetQuantities(IntPtr info, TWallQuantities value) => SetPart(info, Q, value);

        internal static void SlabInfo_GetAttributes(IntPtr info, out TSlabAttributes value) => value = GetPart<TSlabAttributes>(info, A);
        internal static void SlabInfo_SetAttributes(IntPtr info, TSlabAttributes value) => SetPart(info, A, value);
        internal static void SlabInfo_GetPlacement(IntPtr info, out TSlabPlacement value) => value = GetPart<TSlabPlacement>(info, P);
        internal static void SlabInfo_SetPlacement(IntPtr info, TSlabPlacement value) => SetPart(info, P, value);
        internal static void SlabInfo_GetQuantities(IntPtr info, out THorizontalStructureQuantities value) => value = GetPart<THorizontalStructureQuantities>(info, Q);
        internal static void SlabInfo_SetQuantities(IntPtr info, THorizontalStructureQuantities value) => SetPart(info, Q, value);

        internal static void RoofInfo_GetAttributes(IntPtr info, out TRoofAttributes value) => value = GetPart<TRoofAttributes>(info, A);
        internal static void RoofInfo_SetAttributes(IntPtr info, TRoofAttributes value) => SetPart(info, A, value);
        internal static void RoofInfo_GetPlacement(IntPtr info, out TRoofPlacement value) => value = GetPart<TRoofPlacement>(info, P);
        internal static void RoofInfo_SetPlacement(IntPtr info, TRoofPlacement value) => SetPart(info, P, value);
        internal static void RoofInfo_GetQuantities(IntPtr info, out THorizontalStructureQuantities value) => value = GetPart<THorizontalStructureQuantities>(info, Q);
        internal static void RoofInfo_SetQuantities(IntPtr info, THorizontalStructureQuantities value) => SetPart(info, Q, value);

        internal static void ShellInfo_GetAttributes(IntPtr info, out TShellAttributes value) => value = GetPart<TShellAttributes>(info, A);
        internal static void ShellInfo_SetAttributes(IntPtr info, TShellAttributes value) => SetPart(info, A, value);
        internal static void ShellInfo_GetPlacement(IntPtr info, out TShellPlacement value) => value = GetPart<TShellPlacement>(info, P);
        internal static void ShellInfo_SetPlacement(IntPtr info, TShellPlacement value) => SetPart(info, P, value);
        internal static void ShellInfo_GetQuantities(IntPtr info, out THorizontalStructureQuantities value) => value = GetPart<THorizontalStructureQuantities>(info, Q);
        internal static void ShellInfo_SetQuantities(IntPtr info, THorizontalStructureQuantities value) => SetPart(info, Q, value);

        internal static void ColumnInfo_GetAttributes(IntPtr info, out TColumnAttributes value) => value = GetPart<TColumnAttributes>(info, A);
        internal static void ColumnInfo_SetAttributes(IntPtr info, TColumnAttributes value) => SetPart(info, A, value);
        internal static void ColumnInfo_GetPlacement(IntPtr info, out TColumnPlacement value) => value = GetPart<TColumnPlacement>(info, P);
        internal static void ColumnInfo_SetPlacement(IntPtr info, TColumnPlacement value) => SetPart(info, P, value);
        internal static void ColumnInfo_GetQuantities(IntPtr info, out TColumnQuantities value) => value = GetPart<TColumnQuantities>(info, Q);
        internal static void ColumnInfo_SetQuantities(IntPtr info, TColumnQuantities value) => SetPart(info, Q, value);

        internal static void BeamInfo_GetAttributes(IntPtr info, out TBeamAttributes value) => value = GetPart<TBeamAttributes>(info, A);
        internal static void BeamInfo_SetAttributes(IntPtr info, TBeamAttributes value) => SetPart(info, A, value);
        internal static void BeamInfo_GetPlacement(IntPtr info, out TBeamPlacement value) => value = GetPart<TBeamPlacement>(info, P);
        internal static void BeamInfo_SetPlacement(IntPtr info, TBeamPlacement value) => SetPart(info, P, value);
        internal static void BeamInfo_GetQuantities(IntPtr info, out TBeamQuantities value) => value = GetPart<TBeamQuantities>(info, Q);
        internal static void BeamInfo_SetQuantities(IntPtr info, TBeamQuantities value) => SetPart(info, Q, value);

        internal static void ObjectInfo_GetAttributes(IntPtr info, out TObjectAttributes value) => value = GetPart<TObjectAttributes>(info, A);
        internal static void ObjectInfo_SetAttributes(IntPtr info, TObjectAttributes value) => SetPart(info, A, value);
        internal static void ObjectInfo_GetPlacement(IntPtr info, out TObjectPlacement value) => value = GetPart<TObjectPlacement>(info, P);
        internal static void ObjectInfo_SetPlacement(IntPtr info, TObjectPlacement value) => SetPart(info, P, value);
        internal static void ObjectInfo_GetQuantities(IntPtr info, out TObjectQuantities value) => value = GetPart<TObjectQuantities>(info, Q);
        internal static void ObjectInfo_SetQuantities(IntPtr info, TObjectQuantities value) => SetPart(info, Q, value);

        internal static void LampInfo_GetAttributes(IntPtr info, out TLampAttributes value) => value = GetPart<TLampAttributes>(info, A);
        internal static void LampInfo_SetAttributes(IntPtr info, TLampAttributes value) => SetPart(info, A, value);
        internal static void LampInfo_GetPlacement(IntPtr info, out TLampPlacement value) => value = GetPart<TLampPlacement>(info, P);
        internal static void LampInfo_SetPlacement(IntPtr info, TLampPlacement value) => SetPart(info, P, value);
        internal static void LampInfo_GetQuantities(IntPtr info, out TObjectQuantities value) => value = GetPart<TObjectQuantities>(info, Q);
        internal static void LampInfo_SetQuantities(IntPtr info, TObjectQuantities value) => SetPart(info, Q, value);

        internal static void SkylightInfo_GetAttributes(IntPtr info, out TSkylightAttributes value) => value = GetPart<TSkylightAttributes>(info, A);
        internal static void SkylightInfo_SetAttributes(IntPtr info, TSkylightAttributes value) => SetPart(info, A, value);
        internal static void SkylightInfo_GetPlacement(IntPtr info, out TSkylightPlacement value) => value = GetPart<TSkylightPlacement>(info, P);
        internal static void SkylightInfo_SetPlacement(IntPtr info, TSkylightPlacement value) => SetPart(info, P, value);
        internal static void SkylightInfo_GetQuantities(IntPtr info, out TSkylightQuantities value) => value = GetPart<TSkylightQuantities>(info, Q);
        internal static void SkylightInfo_SetQuantities(IntPtr info, TSkylightQuantities value) => SetPart(info, Q, value);
    }
}

