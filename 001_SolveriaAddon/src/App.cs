using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;

namespace Solveria.Addon
{
    /// <summary>
    /// Start of the add-in: registers the element synchroniser with Revit
    /// </summary>
    public class App : IExternalApplication
    {
        ElementSynchronizer synchronizer;

        public Result OnStartup(UIControlledApplication application)
        {
            synchronizer = new ElementSynchronizer(application.ActiveAddInId);
            UpdaterRegistry.RegisterUpdater(synchronizer);
            UpdaterRegistry.AddTrigger(synchronizer.GetUpdaterId(), synchronizer.GetElementFilter(), Autodesk.Revit.DB.Element.GetChangeTypeGeometry());
            UpdaterRegistry.AddTrigger(synchronizer.GetUpdaterId(), synchronizer.GetElementFilter(), Autodesk.Revit.DB.Element.GetChangeTypeElementAddition());

            application.ControlledApplication.DocumentOpened += DocumentOpened;
            application.ControlledApplication.DocumentChanged += DocumentChanged;
            application.ControlledApplication.DocumentClosing += DocumentClosing;
            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            application.ControlledApplication.DocumentOpened -= DocumentOpened;
            application.ControlledApplication.DocumentChanged -= DocumentChanged;
            application.ControlledApplication.DocumentClosing -= DocumentClosing;
            UpdaterRegistry.UnregisterUpdater(synchronizer.GetUpdaterId());
            return Result.Succeeded;
        }

        void DocumentOpened(object sender, DocumentOpenedEventArgs e)
        {
            synchronizer.Init(e.Document);
        }

        void DocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            synchronizer.ProcessDocumentChanged(e);
        }

        void DocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            synchronizer.Clear(e.Document);
        }
    }
}
