/*
 * Runs the anchor dialog on walls the user picks. Execute asks for a wall selection, turns the
 * references into elements and fills an AnchorViewModel with the document, application and walls.
 * GetSandwiches then reads the Solveria user data of each distinct wall type, lets
 * BuildingGeometry turn it into sandwich definitions and builds one view model per definition. The
 * dialog is modal, so Execute returns only after it closes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Newtonsoft.Json.Linq;
using Solveria.Common;
using Solveria.Common.UserData;
using torderel.Model.Revit;
using torderel.View;
using torderel.ViewModel;

namespace torderel
{
    /// <summary>
    /// Asks the user to pick walls and opens the anchor dialog on them.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class AnchorCommand : IExternalCommand
    {
        /// <summary>
        /// TransactionMode.Manual means Revit opens no transaction for this command, so anything
        /// the dialog changes in the model needs its own transaction.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;
            IList<Reference> picked;
            try
            {
                picked = uidoc.Selection.PickObjects(ObjectType.Element, new SelectionWallFilter(), AnchorSettings.Instance.Strings["STR_PICK_WALLS"]);
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                // Escape during picking ends the command as cancelled without opening the dialog.
                return Result.Cancelled;
            }
            List<Element> walls = picked.Select(x => doc.GetElement(x)).ToList();

            AnchorViewModel viewModel = new AnchorViewModel();
            viewModel.Document = doc;
            viewModel.Application = commandData.Application.Application;
            viewModel.UIDocument = uidoc;
            viewModel.Walls = walls;
            viewModel.Sandwiches = GetSandwiches(doc, walls);

            new AnchorWindow(viewModel).ShowDialog();
            // Returns Succeeded whatever the user does in the dialog.
            return Result.Succeeded;
        }

        /// <summary>
        /// One sandwich per wall type whose Solveria user data defines an anchor. Its anchors are
        /// the type's "anchors" list, or else the type's own anchor; the first one is selected.
        /// </summary>
        public static ObservableCollection<SandwichAnchorViewModel> GetSandwiches(Document doc, IEnumerable<Element> walls)
        {
            UserDataStorage storage = new UserDataStorage(doc);
            Dictionary<ElementId, JObject> composites = new Dictionary<ElementId, JObject>();
            // Distinct reads each wall type once, however many picked walls share it.
            foreach (ElementId typeId in walls.Select(x => x.GetTypeId()).Distinct())
            {
                string userData = storage.ReadData(doc.GetElement(typeId));
                if (!string.IsNullOrEmpty(userData))
                    composites[typeId] = JObject.Parse(userData);
            }

            BuildingGeometry geometry = new BuildingGeometry(doc, null);
            geometry.LoadSandwichDefinitions(composites);

            ObservableCollection<SandwichAnchorViewModel> sandwiches = new ObservableCollection<SandwichAnchorViewModel>();
            foreach (var definition in geometry.AnchorData.SandwichDefinitions)
            {
                // Definitions are matched to types by integer id, and First throws if a
                // definition's id belongs to none of the read types.
                JToken anchors = composites.First(x => x.Key.IntegerValue == definition.Id).Value["anchors"];
                SandwichAnchorViewModel sandwich = new SandwichAnchorViewModel();
                sandwich.Id = definition.Id;
                sandwich.SandwichName = definition.Name;
                sandwich.Insulation = definition.InsulationType;
                sandwich.Substrate = definition.UnderlayType;
                // Without an "anchors" key the type gets one anchor built from its definition; an
                // empty "anchors" list leaves no anchor and a null SelectedAnchor.
                sandwich.Anchors = anchors != null ? anchors.ToObject<List<Anchor>>() : new List<Anchor>
                {
                    new Anchor
                    {
                        Name = definition.AnchorName, Montage = definition.MontageType, Rpanel = definition.Rpanel, Rjoint = definition.Rjoint,
                        InSituForce = definition.Nrk, SystemKlasse = definition.SystemKlasse, EticsDensity = definition.EticsDensity, Schema = definition.AnchorSchema
                    }
                };
                sandwich.SelectedAnchor = sandwich.Anchors.FirstOrDefault();
                sandwiches.Add(sandwich);
            }
            return sandwiches;
        }
    }
}
