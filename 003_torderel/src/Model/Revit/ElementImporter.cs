/*
 * Copies a schedule view with a language-specific name from a template project into the target
 * document, but only when the target has no schedule of that name. The constructor picks the name
 * from App.Lang, and GetSchedule matches it exactly in both documents. CopySchedule opens the
 * template path from AnchorSettings and copies the schedule inside a transaction. It then briefly
 * activates the copy, returns to the previous view and closes the schedule's tab. Any error is
 * shown in a message box, and the template is closed without saving whenever it was opened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Application = Autodesk.Revit.ApplicationServices.Application;
using System.Windows;


namespace torderel.Model.Revit
{
    public class ElementImporter
    {
        protected  string SCHEDULE_NAME = "Kotvení ETICS";

        public ElementImporter()
        {
            // Unrecognized language codes fall back to the English name, so the field is always
            // set to one of four names.
            switch(App.Lang)
            {
                case "cs":
                    SCHEDULE_NAME = "Kotvení ETICS";
                    break;
                case "es":
                    SCHEDULE_NAME = "Anclajes SATE";
                    break;
                case "de":
                    SCHEDULE_NAME = "WDVS Verankerung";
                    break;
                default:
                    SCHEDULE_NAME = "ETICS Anchors";
                    break;
            }
        }
        public void CopySchedule(Application app, Document targetDoc, UIDocument uidoc)
        {
            Element sc = GetSchedule(targetDoc);
            // An existing schedule with the same name stops the copy, so repeated calls do not
            // duplicate it.
            if (sc != null) return;
            Document sourceDoc = null;
            // The view active before the copy, restored after the schedule has been shown.
            Autodesk.Revit.DB.View current = targetDoc.ActiveView;
            try
            {
                sourceDoc = app.OpenDocumentFile(AnchorSettings.Instance.ScheduleTemplate);
                Element schedule = GetSchedule(sourceDoc);
                if(schedule != null)
                {
                    ElementId copiedSchedule = CopyElement(sourceDoc, targetDoc, schedule.Id);
                    ViewSchedule scheduleView = targetDoc.GetElement(copiedSchedule) as ViewSchedule;
                    // Activates the new schedule, then switches back to the saved view, leaving
                    // the user where they started.
                    uidoc.ActiveView = scheduleView;
                    uidoc.RefreshActiveView();
                    uidoc.RequestViewChange(scheduleView);
                    uidoc.ActiveView = current;
                    uidoc.RefreshActiveView();
                    uidoc.RequestViewChange(current);
                    // Closes the schedule's tab if it is still open after switching back.
                    UIView uiv = uidoc.GetOpenUIViews().Where(x => x.ViewId == scheduleView.Id).FirstOrDefault();
                    if(uiv != null) uiv.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Passing false discards any changes to the template document.
                if (sourceDoc != null) sourceDoc.Close(false);
            }
        }

        private Element GetSchedule(Document doc)
        {
            // Returns the first schedule whose name equals the chosen name, or null if none
            // matches.
            return new FilteredElementCollector(doc)
                .OfClass(typeof(ViewSchedule))
                .Where(x => x.Name == SCHEDULE_NAME).FirstOrDefault();
        }

        private ElementId CopyElement(Document sourceDoc, Document targetDoc, ElementId element)
        {
            ElementId eid = ElementId.InvalidElementId;
            using (Transaction t = new Transaction(targetDoc))
            {
                t.Start("SolveRia - Element transfer");
                CopyPasteOptions options = new CopyPasteOptions();
                options.SetDuplicateTypeNamesHandler(new TransferHandler());
                eid = ElementTransformUtils.CopyElements(sourceDoc, new ElementId[] { element }, targetDoc, null, options).FirstOrDefault();
                t.Commit();
            }
            return eid;
        }

    }
    public class TransferHandler : IDuplicateTypeNamesHandler
    {
        public DuplicateTypeAction OnDuplicateTypeNamesFound( DuplicateTypeNamesHandlerArgs args)
        {
            // Type name clashes keep the target document's existing types instead of the copied
            // ones.
            return DuplicateTypeAction.UseDestinationTypes;
        }
    }
}
