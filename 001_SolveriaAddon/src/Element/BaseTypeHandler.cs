/*
 * Converts Revit host elements into export records: header fields, optional user data, wall-join
 * relations, parameters and faceted geometry. DumpHostElementsCommon is the entry point for host
 * objects; it fills geometry and placement only when the details flags ask for them, then always
 * runs DumpElementsCommon. Geometry flows from Revit solids, with instances expanded recursively,
 * into Shape3D faces built from Poly3D outlines and holes. The two constructor handlers are kept
 * in protected fields for derived handlers, and only baseHandler is used here, to reach the active
 * document.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.IFC;
using Solveria.Common;
using MelroBex.SolveriaGeometry;
using MelroBex.Handlers;
using MelroBex.Handlers.Element.Definitions;
using MelroBex.UserData;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solveria.Addon.Element
{
  class BaseTypeHandler
  {
    protected readonly ElementHandler baseHandler;
    protected readonly AttributeHandler attributeHandler;


    public BaseTypeHandler(ElementHandler baseHandler,AttributeHandler attributeHandler)
    {
      this.baseHandler = baseHandler;
      this.attributeHandler = attributeHandler;
    }

    public void DumpHostElementsCommon(DetailsType details, HostObject ho, TElementInfo info)
    {
      if (details.HasFlag(DetailsType.Geometry))
      {
        DumpGeometry(ho, info.Geometry);
      }

      if(details.HasFlag(DetailsType.ElementPlacement))
      {
        DumpPlacementCommon(ho, info.ElementPlacement);
      }

      DumpElementsCommon(details, ho, info);
    }

    public void DumpElementsCommon(DetailsType details, Autodesk.Revit.DB.Element element, TElementInfo info)
    {
      // FloorIndex receives the raw integer value of the level id, not a position in a list of
      // levels.
      info.Header.FloorIndex = element.LevelId.IntegerValue;
      // A value of -1 marks an invalid id, so elements outside a group or not demolished leave
      // these header fields untouched.
      if (element.GroupId.IntegerValue != -1)
      {
        info.Header.GroupId = element.GroupId.IntegerValue;
      }
      if (element.DemolishedPhaseId.IntegerValue != -1)
      {
        info.Header.RenovationStatus = TRenovationStatus.Demolished;
        info.Header.RenovationFilterId = element.DemolishedPhaseId.IntegerValue;
      }

      if (details.HasFlag(DetailsType.UserData))
      {
        // A new storage reader is built on each call against the active UI document, so this step
        // needs an open document.
        UserDataStorage storage = new UserDataStorage(baseHandler.App.ActiveUIDocument.Document);

        info.UserData.Set(storage.ReadData(element));

        // The guid is added only when it is missing, so an id already read from storage is kept
        // rather than replaced; the properties object is disposed when the block ends.
        using (var properties = info.UserData.GetProperties())
        {

          if (!properties.HasUniquePropertyValue("guid"))
          {
            properties.SetUniquePropertyValue("guid", Guid.NewGuid().ToString());
          }

        }
      }
    }

    /// <summary>
    /// Only walls yield results, and any other host returns an empty list. Ids come from the
    /// elements that generated each solid face, minus the wall itself, and a linear search drops
    /// duplicates, so a floor that cuts several faces is listed once.
    /// </summary>
    IEnumerable<ElementId> JoinedElements(HostObject ho)
    {
      List<ElementId> ids = new List<ElementId>();
      if (ho is Wall)
      {
        Wall wall = ho as Wall;
        GeometryElement geom = wall.get_Geometry(new Options());

        foreach (var go in geom)
        {
          if (go is Solid)
          {
            Solid solid = go as Solid;
            foreach (Face face in solid.Faces)
            {
              var elements = wall.GetGeneratingElementIds(face);
              elements.Remove(wall.Id);
              foreach (var element in elements)
              {
                if (!ids.Contains(element))
                {
                  ids.Add(element);
                }
              }
            }
          }
        }
      }
      return ids;
    }
    /// <summary>
    /// Does nothing when placement is null; otherwise it records one Intersection relation for each
    /// element that JoinedElements finds.
    /// </summary>
    public void DumpPlacementCommon(HostObject ho, TElementPlacement placement)
    {
      if (placement == null) return;
      var joinedWalls = JoinedElements(ho);
      foreach (var wallId in joinedWalls)
      {
        placement.AppendRelation(new TRelation
        {
          SiblingId = wallId.IntegerValue,
          Type = TRelationType.Intersection
        });
      }
    }

    /// <summary>
    /// Walls take their outline normal from the wall orientation. Other hosts take the normal of
    /// their first bottom face, sampled at UV (0,0), and keep no normal when that reference does
    /// not resolve to a face.
    /// </summary>
    public void DumpGeometry(HostObject hostObject, TGeometry target)
    {
      GeometryElement geometry = hostObject.get_Geometry(new Options());
      if (hostObject is Wall)
      {
        target.OutlineNormal = (hostObject as Wall).Orientation.ToPoint3D();
      }
      else
      {
        var references = HostObjectUtils.GetBottomFaces(hostObject);
        Face face = hostObject.GetGeometryObjectFromReference(references[0]) as Face;
        if (face != null)
        {
          target.OutlineNormal = face.ComputeNormal(new UV(0, 0)).ToPoint3D();
        }

      }
      this.DumpGeometry(geometry, target);
    }

    public void DumpParameters(ParameterSet parameters, TObjectParameters target)
    {
      foreach (Parameter parameter in parameters)
      {
        // Built-in parameters are keyed by their enum name rather than the display name, while
        // other parameters use their definition name.
        string name = parameter.Definition is InternalDefinition ? (parameter.Definition as InternalDefinition).BuiltInParameter.ToString() : parameter.Definition.Name;
        // A failure while reading one parameter skips only that parameter, and any storage type
        // outside the four handled here is skipped too.
        try
        {
          if (parameter.StorageType == StorageType.String)
          {
            target.AddParameter(name, parameter.AsString());
          }
          else if (parameter.StorageType == StorageType.ElementId)
          {
            target.AddParameter(name, parameter.AsElementId().ToString());
          }
          else if (parameter.StorageType == StorageType.Double)
          {
            target.AddParameter(name, parameter.BT_AsDouble());
          }
          else if (parameter.StorageType == StorageType.Integer)
          {
            target.AddParameter(name, parameter.AsInteger());
          }
          else
          {
            continue;
          }
        }
        catch (Exception)
        {
          continue;
        }
      }
    }

    /// <summary>
    /// Geometry instances are expanded recursively, so nested geometry is flattened into the same
    /// target, and each solid becomes one Shape3D.
    /// </summary>
    public void DumpGeometry(GeometryElement geometry, TGeometry target)
    {
      foreach (GeometryObject go in geometry)
      {
        GeometryInstance instance = go as GeometryInstance;
        if (instance != null)
        {
          var insGeom = instance.GetInstanceGeometry(instance.Transform);
          this.DumpGeometry(insGeom, target);
          continue;
        }

        Solid solid = go as Solid;
        if (solid != null)
        {
          using (Shape3D shape = new Shape3D())
          {
            foreach (Face face in solid.Faces)
            {
              var normVector = face.ComputeNormal(new UV(0, 0));

              // SortCurveLoops groups a face's loops so that each group holds an outer boundary
              // and the holes inside it, and one Poly3D is built for each group.
              foreach (IList<CurveLoop> loops in ExporterIFCUtils.SortCurveLoops(face.GetEdgesAsCurveLoops()))
              {
                using (Poly3D poly = new Poly3D())
                {
                  poly.NormalVector = normVector.ToPoint3D();
                  foreach (CurveLoop loop in loops)
                  {
                    using (Path3D path = new Path3D())
                    {
                      foreach (Curve curve in loop)
                      {
                        // Each curve adds only its end point, and in a closed loop every vertex is
                        // the end of some curve, so a square with four edges gives four points.
                        var end = curve.GetEndPoint(1);
                        path.Append(end.ToMetricPoint3D());
                      }
                      // The loop's orientation against the face normal decides its role: a
                      // clockwise loop is a hole, and a counterclockwise loop becomes the outline.
                      if (loop.IsCounterclockwise(normVector) == false) // hole
                      {
                        poly.AppendHole(path);
                      }
                      else
                      {
                        poly.Outline = path;
                        continue;
                      }
                    }
                  }
                  shape.AddFace(poly);
                }
              }
            }
            target.AddShape(shape);
          }
        }
      }
    }
  }
}
