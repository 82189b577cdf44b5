/*
 * Gives the connector core one handler per supported element kind, each built once and returned on
 * every request.
 */
using Autodesk.Revit.UI;
using MelroBex.Handlers;
using MelroBex.Handlers.Element;

namespace Solveria.Addon.Element
{
  /// <summary>
  /// The add-in's element handler for the connector core; its handlers read the active document of App
  /// </summary>
  class ElementHandler : MelroBex.Handlers.Element.ElementHandler
  {
    readonly DoorHandler doorHandler;
    readonly FloorHandler floorHandler;
    readonly RoofHandler roofHandler;
    readonly OpeningHandler openingHandler;

    public ElementHandler()
    {
      // One attribute handler is shared by all four handlers, and each receives this element
      // handler so it can reach App.
      AttributeHandler attributeHandler = new AttributeHandler();
      doorHandler = new DoorHandler(this, attributeHandler);
      floorHandler = new FloorHandler(this, attributeHandler);
      roofHandler = new RoofHandler(this, attributeHandler);
      openingHandler = new OpeningHandler(this, attributeHandler);
    }

    /// <summary>
    /// Null until App.DocumentOpened assigns it.
    /// </summary>
    public UIApplication App { get; set; }

    public override IDoorHandler GetDoorHandler() { return doorHandler; }
    /// <summary>
    /// Revit floors answer the core's slab requests.
    /// </summary>
    public override ISlabHandler GetSlabHandler() { return floorHandler; }
    public override IRoofHandler GetRoofHandler() { return roofHandler; }
    public override IOpeningHandler GetOpeningHandler() { return openingHandler; }
  }
}
