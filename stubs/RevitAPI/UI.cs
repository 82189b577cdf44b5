// Stand-in for Revit (Autodesk.Revit.ApplicationServices, .UI): plain in-memory host application, its events and UI.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;

namespace Autodesk.Revit.ApplicationServices
{
    /// <summary>
    /// The host session. Its events are raised with the document read-only; external events raised meanwhile run
    /// once the outermost event has returned.
    /// </summary>
    public class Application
    {
        internal readonly Dictionary<string, Document> Saved = new Dictionary<string, Document>();
        internal UIDocument ActiveUIDocument;
        public Creation.Application Create { get; } = new Creation.Application();
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;
        /// <summary>
        /// The template name is ignored here and the project starts empty, unlike Revit, which
        /// builds the project from the given template.
        /// </summary>
        public Document NewProjectDocument(string templateFileName) => new Document(this, false, "");
        public Document NewFamilyDocument(string templateFileName) => new Document(this, true, templateFileName);

        /// <summary>Opens the document saved under this path in this session (else a new empty one) and raises DocumentOpened.</summary>
        public Document OpenDocumentFile(string modelPathName)
        {
            // A path not saved in this session gives a new empty document here, unlike Revit,
            // which throws when the file cannot be opened.
            if (!Saved.TryGetValue(modelPathName, out var doc)) doc = new Document(this, modelPathName.EndsWith(".rfa", StringComparison.OrdinalIgnoreCase), modelPathName);
            Raise(DocumentOpened, new DocumentOpenedEventArgs(doc), null);
            return doc;
        }

        internal void OnChanged(DocumentChangedEventArgs args) => Raise(DocumentChanged, args, args.GetDocument());
        internal void OnClosing(DocumentClosingEventArgs args) => Raise(DocumentClosing, args, null);

        void Raise<T>(EventHandler<T> handler, T args, Document readOnly)
        {
            ExternalEvent.Depth++;
            if (readOnly != null) readOnly.readOnly++;
            try { handler?.Invoke(this, args); }
            finally { ExternalEvent.Depth--; if (readOnly != null) readOnly.readOnly--; }
            ExternalEvent.RunPending();
        }
    }

    public class ControlledApplication
    {
        readonly Application application;
        public ControlledApplication(Application application) { this.application = application; }
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged { add => application.DocumentChanged += value; remove => application.DocumentChanged -= value; }
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened { add => application.DocumentOpened += value; remove => application.DocumentOpened -= value; }
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing { add => application.DocumentClosing += value; remove => application.DocumentClosing -= value; }
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class ExternalCommandData
    {
        public UIApplication Application { get; set; }
    }

    public class UIApplication
    {
        internal static UIApplication Current;
        public UIApplication(ApplicationServices.Application application) { Application = application; Current = this; }
        public ApplicationServices.Application Application { get; }
        /// <summary>The session's active document: the same for every UIApplication of the session.</summary>
        public UIDocument ActiveUIDocument => Application.ActiveUIDocument;
        public UIDocument OpenAndActivateDocument(string modelPath) => Application.ActiveUIDocument = new UIDocument(Application.OpenDocumentFile(modelPath));
    }

    public class UIDocument
    {
        readonly List<UIView> views = new List<UIView>();
        public UIDocument(Document document) { Document = document; Selection = new Selection.Selection(document); }
        public Document Document { get; }
        public Selection.Selection Selection { get; }
        public View ActiveView { get => Document.ActiveView; set { Document.ActiveView = value; if (!views.Any(v => v.ViewId == value.Id)) views.Add(new UIView(value.Id, views)); } }
        /// <summary>
        /// Empty in this stub, while Revit redraws the active view.
        /// </summary>
        public void RefreshActiveView() { }
        /// <summary>
        /// Switches the view at once here, while Revit makes the change only after the current API
        /// call returns.
        /// </summary>
        public void RequestViewChange(View view) => ActiveView = view;
        public IList<UIView> GetOpenUIViews() => views.ToList();
    }

    public class UIView
    {
        readonly List<UIView> openViews;
        internal UIView(ElementId viewId, List<UIView> openViews) { ViewId = viewId; this.openViews = openViews; }
        public ElementId ViewId { get; }
        public void Close() => openViews.Remove(this);
    }

    public class UIControlledApplication
    {
        readonly List<RibbonPanel> panels = new List<RibbonPanel>();
        public UIControlledApplication(ApplicationServices.Application application, AddInId activeAddInId) { ControlledApplication = new ApplicationServices.ControlledApplication(application); ActiveAddInId = activeAddInId; activeAddInId.Application = application; }
        public ApplicationServices.ControlledApplication ControlledApplication { get; }
        public AddInId ActiveAddInId { get; }
        public RibbonPanel CreateRibbonPanel(string panelName) => CreateRibbonPanel("", panelName);
        /// <summary>
        /// The tab name is ignored here, unlike Revit, which places the panel on that tab.
        /// </summary>
        public RibbonPanel CreateRibbonPanel(string tabName, string panelName) { var panel = new RibbonPanel(panelName); panels.Add(panel); return panel; }
    }

    public class RibbonPanel
    {
        readonly List<RibbonItem> items = new List<RibbonItem>();
        internal RibbonPanel(string name) { Name = name; }
        public string Name { get; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            var item = itemData is PushButtonData p ? new PushButton { AssemblyName = p.AssemblyName, ClassName = p.ClassName, Image = p.Image, LargeImage = p.LargeImage } : new RibbonItem();
            item.Name = itemData.Name; item.ItemText = itemData.Text; item.ToolTip = itemData.ToolTip;
            items.Add(item);
            return item;
        }
    }

    public class RibbonItemData
    {
        public string Name { get; protected set; }
        public string Text { get; set; }
        public string ToolTip { get; set; }
    }

    public class ButtonData : RibbonItemData
    {
        public System.Windows.Media.ImageSource Image { get; set; }
        public System.Windows.Media.ImageSource LargeImage { get; set; }
    }

    public class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) { Name = name; Text = text; AssemblyName = assemblyName; ClassName = className; }
        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
    }

    public class RibbonItem
    {
        public string Name { get; internal set; }
        public string ItemText { get; set; }
        public string ToolTip { get; set; }
    }

    public class PushButton : RibbonItem
    {
        public string AssemblyName { get; internal set; }
        public string ClassName { get; internal set; }
        public System.Windows.Media.ImageSource Image { get; set; }
        public System.Windows.Media.ImageSource LargeImage { get; set; }
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public enum ExternalEventRequest { Accepted, Pending, Denied, TimedOut }

    /// <summary>A raised event runs its handler with the UIApplication once the host's current event has returned (at once when none runs).</summary>
    public class ExternalEvent
    {
        [ThreadStatic] internal static int Depth;
        [ThreadStatic] static Queue<ExternalEvent> pending;
        readonly IExternalEventHandler handler;
        ExternalEvent(IExternalEventHandler handler) { this.handler = handler; }
        static Queue<ExternalEvent> Pending => pending ?? (pending = new Queue<ExternalEvent>());
        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);
        public bool IsPending => Pending.Contains(this);

        public ExternalEventRequest Raise()
        {
            if (IsPending) return ExternalEventRequest.Pending;
            Pending.Enqueue(this);
            // Runs the handler within Raise when no host event is running, while Revit always
            // calls it later, when the host is idle.
            RunPending();
            return ExternalEventRequest.Accepted;
        }

        internal static void RunPending()
        {
            if (Depth > 0) return;
            Depth++;
            try { while (Pending.Count > 0) Pending.Dequeue().handler.Execute(UIApplication.Current); }
            finally { Depth--; }
        }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Nothing, Element, PointOnElement, Edge, Face, LinkedElement, Subelement }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    /// <summary>No user clicks here: a pick ends as a cancelled selection.</summary>
    public class Selection
    {
        internal Selection(Document document) { }

        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            // Always cancels here, while Revit lets the user pick elements.
            throw new Exceptions.OperationCanceledException("The user cancelled the selection.");
        }
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual, ReadOnly }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class OperationCanceledException : Exception
    {
        public OperationCanceledException(string message) : base(message) { }
    }

    public class ArgumentsInconsistentException : ArgumentException
    {
        public ArgumentsInconsistentException(string message) : base(message) { }
    }
}
