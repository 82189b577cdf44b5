// Stand-in for Revit (Autodesk.Revit.DB): plain in-memory document, transactions, updaters and change events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Elements by id. Changes made inside a transaction are recorded; Commit runs the registered updaters on them
    /// (again on what the updaters change, at most 10 rounds), then raises the application's DocumentChanged.
    /// </summary>
    public class Document
    {
        readonly List<Element> elements = new List<Element>();
        readonly Dictionary<ElementId, Element> byId = new Dictionary<ElementId, Element>();
        int nextId = 1;
        Transaction open;
        internal int readOnly;
        List<ElementId> added = new List<ElementId>(), modified = new List<ElementId>(), roundAdded = new List<ElementId>(), roundModified = new List<ElementId>();
        List<Element> deleted = new List<Element>(), roundDeleted = new List<Element>();

        internal Document(ApplicationServices.Application application, bool isFamilyDocument, string pathName)
        {
            Application = application; IsFamilyDocument = isFamilyDocument; PathName = pathName ?? "";
            Create = new Creation.Document(this);
            if (isFamilyDocument)
            {
                FamilyCreate = new Creation.FamilyItemFactory(this);
                OwnerFamily = new Family(this, Title, BuiltInCategory.OST_GenericModel);
                FamilyManager = new FamilyManager(Title);
            }
            ActiveView = new View(this, "{3D}");
        }

        public ApplicationServices.Application Application { get; }
        public bool IsFamilyDocument { get; }
        public string PathName { get; private set; }
        public string Title => System.IO.Path.GetFileNameWithoutExtension(PathName);
        public Creation.Document Create { get; }
        public Creation.FamilyItemFactory FamilyCreate { get; }
        public Family OwnerFamily { get; }
        public FamilyManager FamilyManager { get; }
        public Settings Settings { get; } = new Settings();
        public View ActiveView { get; set; }
        public Element GetElement(ElementId id) => id != null && byId.TryGetValue(id, out var e) ? e : null;
        public Element GetElement(Reference reference) => GetElement(reference?.ElementId);
        public ICollection<ElementId> Delete(ElementId elementId) => Delete(new List<ElementId> { elementId });

        /// <summary>Deletes the elements and what they host; ids no longer in the document are passed over.</summary>
        public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
        {
            // Nothing checks that a transaction is open: outside one the elements are still
            // removed, just not recorded, whereas Revit throws when a document is modified outside
            // a transaction.
            var result = new List<ElementId>();
            foreach (var id in elementIds.ToList()) Remove(GetElement(id), result);
            return result;
        }

        void Remove(Element e, List<ElementId> result)
        {
            if (e == null || result.Contains(e.Id)) return;
            result.Add(e.Id);
            foreach (var hosted in elements.Where(x => (x as FamilyInstance)?.Host == e || (x as Opening)?.Host == e).ToList()) Remove(hosted, result);
            elements.Remove(e); byId.Remove(e.Id);
            if (open != null) { deleted.Add(e); roundDeleted.Add(e); }
        }

        /// <summary>Stand-in host hook: keeps this document under the path, so that OpenDocumentFile(path) opens it.</summary>
        public void SaveAs(string filepath) { PathName = filepath; Application.Saved[filepath] = this; }

        /// <summary>
        /// In this stub saveModified is ignored, nothing is saved and the document stays usable; in
        /// Revit, true saves the modifications first, and the document is closed.
        /// </summary>
        public bool Close(bool saveModified) { Application.OnClosing(new DocumentClosingEventArgs(this)); return true; }

        /// <summary>Stand-in host hook: the user undid or redid a transaction (the model is not restored here); raises DocumentChanged.</summary>
        public void ReportUndoRedo(UndoOperation operation) => Application.OnChanged(new DocumentChangedEventArgs(this, operation, new List<ElementId>(), new List<ElementId>(), new List<ElementId>()));

        /// <summary>Loads this family document into the target as a family with one type named after it.</summary>
        public Family LoadFamily(Document targetDocument)
        {
            // Only the family's name and category carry over: the single type has zero width and
            // height, while Revit loads the family with all its types and geometry.
            var family = new Family(targetDocument, Title, (BuiltInCategory)OwnerFamily.FamilyCategoryId.IntegerValue);
            new FamilySymbol(family, Title, 0, 0);
            return family;
        }

        internal IEnumerable<Element> Elements => elements;

        internal void Register(Element e)
        {
            e.Id = new ElementId(nextId++);
            elements.Add(e); byId[e.Id] = e;
            // An element made outside a transaction is still added here, just not recorded; Revit
            // throws instead.
            if (open != null) { added.Add(e.Id); roundAdded.Add(e.Id); }
        }

        internal void Touch(Element e, bool geometry)
        {
            if (open == null) return;
            if (!modified.Contains(e.Id)) modified.Add(e.Id);
            if (geometry && !roundModified.Contains(e.Id)) roundModified.Add(e.Id);
        }

        internal void Begin(Transaction t)
        {
            if (open != null) throw new InvalidOperationException("A transaction is already open in this document.");
            if (readOnly > 0) throw new InvalidOperationException("The document is read-only while DocumentChanged is raised.");
            open = t;
        }

        internal void End(bool commit, string name)
        {
            if (!commit)
            {
                foreach (var id in added.Where(byId.ContainsKey)) { elements.Remove(byId[id]); byId.Remove(id); }
                foreach (var e in deleted.Where(e => !added.Contains(e.Id))) { elements.Add(e); byId[e.Id] = e; }
            }
            for (int round = 0; commit && round < 10 && roundAdded.Count + roundModified.Count + roundDeleted.Count > 0; round++)
            {
                var (a, m, d) = (roundAdded, roundModified, roundDeleted);
                (roundAdded, roundModified, roundDeleted) = (new List<ElementId>(), new List<ElementId>(), new List<Element>());
                UpdaterRegistry.Run(this, a, m, d);
            }
            var args = new DocumentChangedEventArgs(this, UndoOperation.TransactionCommitted, added.Where(byId.ContainsKey).ToList(),
                deleted.Select(e => e.Id).Where(id => !added.Contains(id)).ToList(), modified.Where(id => byId.ContainsKey(id) && !added.Contains(id)).ToList());
            open = null;
            added = new List<ElementId>(); modified = new List<ElementId>(); deleted = new List<Element>();
            roundAdded = new List<ElementId>(); roundModified = new List<ElementId>(); roundDeleted = new List<Element>();
            if (commit && args.GetAddedElementIds().Count + args.GetDeletedElementIds().Count + args.GetModifiedElementIds().Count > 0) Application.OnChanged(args);
        }
    }

    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error }

    /// <summary>RollBack removes what the transaction added and restores what it deleted; other changes stay.</summary>
    public class Transaction : IDisposable
    {
        readonly Document document;
        string name;
        TransactionStatus status;
        public Transaction(Document document) : this(document, "") { }
        public Transaction(Document document, string name) { this.document = document; this.name = name; }
        public TransactionStatus Start() => Start(name);
        public TransactionStatus Start(string transactionName) { document.Begin(this); name = transactionName; return status = TransactionStatus.Started; }
        /// <summary>
        /// Commit and RollBack end the document's open transaction even if this one was never
        /// started or has already ended; Revit throws for a transaction that is not started.
        /// </summary>
        public TransactionStatus Commit() { status = TransactionStatus.Committed; document.End(true, name); return status; }
        public TransactionStatus RollBack() { status = TransactionStatus.RolledBack; document.End(false, name); return status; }
        public void Dispose() { if (status == TransactionStatus.Started) RollBack(); }
    }

    public abstract class ElementFilter
    {
        public abstract bool PassesFilter(Element element);
    }

    public class ElementClassFilter : ElementFilter
    {
        readonly Type type;
        public ElementClassFilter(Type type) { this.type = type; }
        public override bool PassesFilter(Element element) => type.IsInstanceOfType(element);
    }

    public class ElementMulticlassFilter : ElementFilter
    {
        readonly List<Type> types;
        public ElementMulticlassFilter(IList<Type> typeList) { types = typeList.ToList(); }
        public override bool PassesFilter(Element element) => types.Any(t => t.IsInstanceOfType(element));
    }

    /// <summary>The document's elements at the time it is made, narrowed by each call.</summary>
    public class FilteredElementCollector : IEnumerable<Element>, IDisposable
    {
        IEnumerable<Element> items;
        /// <summary>
        /// Iterating with no filter applied yields every element here; Revit throws when a
        /// collector is read before any filter is applied.
        /// </summary>
        public FilteredElementCollector(Document document) { items = document.Elements.ToList(); }
        public FilteredElementCollector OfClass(Type type) => WherePasses(new ElementClassFilter(type));
        public FilteredElementCollector WherePasses(ElementFilter filter) { items = items.Where(filter.PassesFilter).ToList(); return this; }
        public FilteredElementCollector WhereElementIsNotElementType() { items = items.Where(e => !(e is ElementType)).ToList(); return this; }
        public ICollection<ElementId> ToElementIds() => items.Select(e => e.Id).ToList();
        public IEnumerator<Element> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }

    public class AddInId
    {
        public AddInId(Guid val) { }
        /// <summary>The session that loaded the add-in (set by UIControlledApplication): its updaters run on that session's documents.</summary>
        internal ApplicationServices.Application Application;
    }

    public class UpdaterId
    {
        readonly AddInId addInId;
        readonly Guid guid;
        public UpdaterId(AddInId addInId, Guid updaterGuid) { this.addInId = addInId; guid = updaterGuid; }
        public AddInId GetAddInId() => addInId;
        public override bool Equals(object obj) => obj is UpdaterId o && o.guid == guid;
        public override int GetHashCode() => guid.GetHashCode();
    }

    public enum ChangePriority { Annotations, FloorsRoofsStructuralWalls, FreeStandingComponents, InteriorWalls, Structure, Views }

    public interface IUpdater
    {
        void Execute(UpdaterData data);
        UpdaterId GetUpdaterId();
        ChangePriority GetChangePriority();
        string GetUpdaterName();
        string GetAdditionalInformation();
    }

    public class UpdaterData
    {
        readonly Document document;
        readonly ICollection<ElementId> modified;
        /// <summary>
        /// No added ids are passed, even when an addition triggered the updater; Revit's
        /// UpdaterData also gives the added and deleted ids in their own lists.
        /// </summary>
        internal UpdaterData(Document document, ICollection<ElementId> modified) { this.document = document; this.modified = modified; }
        public Document GetDocument() => document;
        public ICollection<ElementId> GetModifiedElementIds() => modified.ToList();
    }

    /// <summary>The registered updaters, each with its triggers.</summary>
    public static class UpdaterRegistry
    {
        static readonly List<(IUpdater Updater, List<(ElementFilter Filter, ChangeType Change)> Triggers)> registered = new List<(IUpdater, List<(ElementFilter, ChangeType)>)>();
        static List<(IUpdater Updater, List<(ElementFilter Filter, ChangeType Change)> Triggers)> Registered { get { lock (registered) return registered.ToList(); } }

        public static void RegisterUpdater(IUpdater updater)
        {
            if (IsUpdaterRegistered(updater.GetUpdaterId())) throw new ArgumentException("The updater is already registered.");
            lock (registered) registered.Add((updater, new List<(ElementFilter, ChangeType)>()));
        }

        public static bool IsUpdaterRegistered(UpdaterId id) => Registered.Any(r => r.Updater.GetUpdaterId().Equals(id));
        public static void AddTrigger(UpdaterId id, ElementFilter filter, ChangeType change) => Registered.First(r => r.Updater.GetUpdaterId().Equals(id)).Triggers.Add((filter, change));
        public static void UnregisterUpdater(UpdaterId id) { lock (registered) registered.RemoveAll(r => r.Updater.GetUpdaterId().Equals(id)); }

        /// <summary>
        /// Runs each updater on the elements of its triggers. Revit regenerates an element before it deletes it, so a
        /// deleted element counts among the changed ones (its id no longer gives an element).
        /// </summary>
        internal static void Run(Document doc, List<ElementId> added, List<ElementId> modified, List<Element> deleted)
        {
            foreach (var (updater, triggers) in Registered.Where(r => (r.Updater.GetUpdaterId().GetAddInId().Application ?? doc.Application) == doc.Application))
            {
                bool Passes(Element e, string kind) => e != null && triggers.Any(t => t.Change.Kind == kind && t.Filter.PassesFilter(e));
                var a = added.Where(id => Passes(doc.GetElement(id), "Addition")).ToList();
                var m = modified.Where(id => !added.Contains(id) && Passes(doc.GetElement(id), "Geometry")).Concat(deleted.Where(e => Passes(e, "Geometry")).Select(e => e.Id)).ToList();
                if (a.Count + m.Count > 0) updater.Execute(new UpdaterData(doc, m));
            }
        }
    }

    public enum DuplicateTypeAction { Abort, UseDestinationTypes }

    public class DuplicateTypeNamesHandlerArgs { }

    public interface IDuplicateTypeNamesHandler
    {
        DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args);
    }

    public class CopyPasteOptions
    {
        /// <summary>
        /// The handler is stored but never called, since CopyElements ignores the options; Revit
        /// calls it when copied types have names already used in the destination.
        /// </summary>
        IDuplicateTypeNamesHandler handler;
        public void SetDuplicateTypeNamesHandler(IDuplicateTypeNamesHandler handler) => this.handler = handler;
    }

    public static class ElementTransformUtils
    {
        public static void MoveElement(Document document, ElementId elementToMove, XYZ translation) => document.GetElement(elementToMove).Location.Move(translation);
        public static void RotateElement(Document document, ElementId elementToRotate, Line axis, double angle) => document.GetElement(elementToRotate).Location.Rotate(axis, angle);
        /// <summary>Copies the elements' records into the destination (the transform is not applied).</summary>
        public static ICollection<ElementId> CopyElements(Document sourceDocument, ICollection<ElementId> elementsToCopy, Document destinationDocument, Transform transform, CopyPasteOptions options) => elementsToCopy.Select(id => sourceDocument.GetElement(id).CopyTo(destinationDocument).Id).ToList();
    }
}

namespace Autodesk.Revit.DB.Events
{
    public enum UndoOperation { TransactionCommitted, TransactionUndone, TransactionRedone, TransactionGroupRolledBack }

    public class RevitAPIEventArgs : EventArgs { }

    public class DocumentChangedEventArgs : RevitAPIEventArgs
    {
        readonly Document document;
        readonly ICollection<ElementId> added, deleted, modified;
        internal DocumentChangedEventArgs(Document document, UndoOperation operation, ICollection<ElementId> added, ICollection<ElementId> deleted, ICollection<ElementId> modified)
        {
            this.document = document; Operation = operation; this.added = added; this.deleted = deleted; this.modified = modified;
        }

        public UndoOperation Operation { get; }
        public Document GetDocument() => document;
        public ICollection<ElementId> GetAddedElementIds() => added.ToList();
        public ICollection<ElementId> GetDeletedElementIds() => deleted.ToList();
        public ICollection<ElementId> GetModifiedElementIds() => modified.ToList();
    }

    public class DocumentOpenedEventArgs : RevitAPIEventArgs
    {
        internal DocumentOpenedEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class DocumentClosingEventArgs : RevitAPIEventArgs
    {
        internal DocumentClosingEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }
}

namespace Autodesk.Revit.Creation
{
    public class Application
    {
        public CurveArray NewCurveArray() => new CurveArray();
    }

    public class Document
    {
        readonly DB.Document doc;
        internal Document(DB.Document doc) { this.doc = doc; }
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, StructuralType structuralType) => new FamilyInstance(doc, location, symbol, null, null, structuralType);
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType) => new FamilyInstance(doc, location, symbol, null, level, structuralType);
        /// <summary>In a wall the instance's point goes onto the wall's location line, its height kept.</summary>
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Element host, Level level, StructuralType structuralType) => new FamilyInstance(doc, location, symbol, host, level, structuralType);
        public Opening NewOpening(Wall wall, XYZ pntStart, XYZ pntEnd) => new Opening(doc, wall, pntStart, pntEnd);
        /// <summary>
        /// perpendicularFace is ignored here; Revit uses it to choose between a cut normal to the
        /// host face and a vertical cut.
        /// </summary>
        public Opening NewOpening(Element hostElement, CurveArray profile, bool perpendicularFace) => new Opening(doc, hostElement, profile);

        public FootPrintRoof NewFootPrintRoof(CurveArray footPrint, Level level, RoofType roofType, out ModelCurveArray footPrintToModelCurvesMapping)
        {
            // The mapping is left empty; Revit fills it with the model curves it makes for the
            // footprint.
            footPrintToModelCurvesMapping = new ModelCurveArray();
            return new FootPrintRoof(doc, footPrint, level, roofType);
        }

        public ModelCurve NewModelCurve(Curve geometryCurve, SketchPlane sketchPlane) => new ModelCurve(doc, geometryCurve, sketchPlane);

        public ModelCurveArray NewModelCurveArray(CurveArray curveArray, SketchPlane sketchPlane)
        {
            var result = new ModelCurveArray();
            foreach (var curve in curveArray) result.Append(NewModelCurve(curve, sketchPlane));
            return result;
        }

        public Group NewGroup(ICollection<ElementId> elementIds) => new Group(doc, elementIds);
    }

    public class FamilyItemFactory
    {
        readonly DB.Document doc;
        internal FamilyItemFactory(DB.Document doc) { this.doc = doc; }
        /// <summary>
        /// isSolid and the sketch plane are ignored, so a void comes out as a plain extrusion;
        /// Revit makes a void form when isSolid is false.
        /// </summary>
        public Extrusion NewExtrusion(bool isSolid, CurveArrArray profile, SketchPlane sketchPlane, double end) => new Extrusion(doc, profile, end);
        /// <summary>
        /// Only the text is kept: the type, sketch plane, position, alignment and depth are
        /// ignored, unlike in Revit.
        /// </summary>
        public ModelText NewModelText(string text, ModelTextType modelTextType, SketchPlane sketchPlane, XYZ position, HorizontalAlign horizontalAlign, double depth) => new ModelText(doc, text);
    }
}
