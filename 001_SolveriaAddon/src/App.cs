/*
 * Wires the add-in into Revit. At startup it registers an updater that fires on geometry changes
 * and additions of the elements its filter selects, subscribes to document open, change and close
 * events, and hands the element handler to the connector core. Each opened document initialises
 * the synchroniser and gives the handler a UIApplication, while changes and closings go to the
 * synchroniser. Shutdown undoes the subscriptions and the updater registration.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;

namespace Solveria.Addon
{
    /// <summary>
    /// Start of the add-in: registers the element synchroniser with Revit, hands the element handler and the progress
    /// window to the connector core
    /// </summary>
    public class App : IExternalApplication
    {
        ElementSynchronizer synchronizer;
        /// <summary>
        /// Written as Element.ElementHandler because inside Solveria.Addon the bare name Element
        /// means the namespace Solveria.Addon.Element; for the same reason the triggers below spell
        /// out Autodesk.Revit.DB.Element.
        /// </summary>
        Element.ElementHandler elementHandler;
        ProgressWindow progressWindow;

        public Result OnStartup(UIControlledApplication application)
        {
            synchronizer = new ElementSynchronizer(application.ActiveAddInId);
            // Registration comes first, because Revit accepts triggers only for an updater id that
            // is already registered.
            UpdaterRegistry.RegisterUpdater(synchronizer);
            UpdaterRegistry.AddTrigger(synchronizer.GetUpdaterId(), synchronizer.GetElementFilter(), Autodesk.Revit.DB.Element.GetChangeTypeGeometry());
            UpdaterRegistry.AddTrigger(synchronizer.GetUpdaterId(), synchronizer.GetElementFilter(), Autodesk.Revit.DB.Element.GetChangeTypeElementAddition());

            application.ControlledApplication.DocumentOpened += DocumentOpened;
            application.ControlledApplication.DocumentChanged += DocumentChanged;
            application.ControlledApplication.DocumentClosing += DocumentClosing;

            elementHandler = new Element.ElementHandler();
            progressWindow = new ProgressWindow();
            MelroBex.SolveriaCommon.RegisterElementHandler(elementHandler);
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
            // Set again on every open, so the handlers follow the application of the most recently
            // opened document.
            elementHandler.App = new UIApplication(e.Document.Application);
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
