using Autodesk.Revit.UI;

namespace Solveria.Addon.Element
{
  /// <summary>
  /// The add-in's element handler for the connector core; its handlers read the active document of App
  /// </summary>
  class ElementHandler : MelroBex.Handlers.Element.ElementHandler
  {
    public UIApplication App { get; set; }
  }
}
