/*
 * Door handler that reuses the opening logic of its base class, limited to the door category.
 * Listing, deleting and reading door info delegate to the base, and writing door info is rejected.
 */
using Autodesk.Revit.DB;
using MelroBex.Handlers;
using MelroBex.Handlers.Element;
using System;
using System.Collections.Generic;

namespace Solveria.Addon.Element
{
  internal class DoorHandler : OpeningHandlerBase, IDoorHandler
  {

    public DoorHandler(ElementHandler baseHandler,AttributeHandler attributeHandler) : base(baseHandler,attributeHandler, BuiltInCategory.OST_Doors)
    {
    }

    public void DeleteDoors(IEnumerable<String> ids)
    {
      DeleteElements(ids);
    }

    public void GetDoorInfo(DetailsType details, ref TDoorInfo info)
    {
      // Attributes and Placement are passed by ref together with the info, so the base method can
      // fill them in.
      GetElementInfo(details, info, ref info.Attributes, ref info.Placement);
    }

    public IEnumerable<string> ListDoors()
    {
      return ListElements();
    }

    public string SetDoorInfo(DetailsType details, TDoorInfo info)
    {
      // Always throws, so door data cannot be written back through this handler.
      throw new NotSupportedException("Setting door info is not supported.");
    }
  }
}
