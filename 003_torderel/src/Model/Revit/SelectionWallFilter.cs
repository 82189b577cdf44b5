/*
 * Restricts interactive picking to whole walls and face walls; reference picks such as faces or
 * edges are always rejected.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace torderel.Model.Revit
{
    public class SelectionWallFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            return elem is Wall || elem is FaceWall;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
