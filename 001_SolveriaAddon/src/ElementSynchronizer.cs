/*
 * Keeps target elements in a Revit model aligned with the source element each one is linked to,
 * driven by synchronisation records read from element user data. Init builds a per-document map
 * from source id to target ids and their records, and ElementsAdded, ElementDeleted and the
 * undo/redo rebuild keep that map current. When a source changes, ElementUpdated reads its flip,
 * rotation, inclination, length, height and host placement once and writes the chosen properties
 * and position onto each target. Execute does this as the registered updater, while
 * ProcessDocumentChanged hands its work to a raised event that opens its own transaction. The
 * nestLevel counter limits how often Execute re-enters from its own edits.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using MelroBex.SolveriaGeometry;
using MelroBex.UserData;
using Solveria.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solveria.Addon
{
    /// <summary>
    /// Synchroniser of element positions based on their hosts
    /// </summary>
    class ElementSynchronizer : IUpdater
    {
        /// <summary>
        /// Built once from the add-in id and a fixed GUID, and returned unchanged by GetUpdaterId
        /// on every call.
        /// </summary>
        readonly UpdaterId updaterID;

	    public ElementSynchronizer(AddInId addInId) {
            updaterID = new UpdaterId(addInId, new Guid("5C867FE1-9794-4B8A-BEF3-12208B31244C"));
        }

        /// <summary>
        /// Initialises synchronisation dictionary for a given document
        /// </summary>
        /// <param name="doc"></param>
        public void Init(Document doc) {
            // Family documents get no synchronisation, and their map is left untouched.
            if (doc.IsFamilyDocument) {
                return;
            }

            // Dropping the old map first keeps AddInfo from meeting a target that is already
            // filed, which would make its Dictionary.Add throw.
            Clear(doc);

            FilteredElementCollector collector = new FilteredElementCollector(doc).WherePasses(GetElementFilter());
            // One user-data holder is reused for every element: BT_GetUserData refills it for each
            // element, and the using block disposes it after the scan.
            using (SolveriaUserData ud = new SolveriaUserData()) {
                foreach (Autodesk.Revit.DB.Element element in collector)
                {
                    element.BT_GetUserData(ud);
                    if (!ud.IsDefault() && ud.HasElementSynchronization())
                    {
                        // The record is read from the target element's own data, keyed by its id,
                        // and names that target's parent, which is the source.
                        ElementSynchronisationInfo sInfo = ud.GetElementSynchronization(element.Id.ToString());
                        // Disabled records are left out, so their targets are never updated.
                        if (sInfo.IsEnabled())
                        {
                            AddInfo(doc, sInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This dictionary maps source element to a dictionary,
        /// which maps target element to element synchronization info
        /// </summary>
        private readonly Dictionary<Document, Dictionary<ElementId, Dictionary<ElementId, ElementSynchronisationInfo>>> SynchronisedElements = new Dictionary<Document, Dictionary<ElementId, Dictionary<ElementId, ElementSynchronisationInfo>>>();

        /// <summary>
        /// Clears local synchronisation dictionary
        /// </summary>
        /// <param name="doc"></param>
        public void Clear(Document doc)
        {
            // After removal, ElementUpdated returns -1 for this document until Init or
            // ElementsAdded fills the map again.
            SynchronisedElements.Remove(doc);
        }

        /// <summary>
        /// Immediate synchronisation of host changes to target elements
        /// </summary>
        /// <param name="e"></param>
        internal void ProcessDocumentChanged(DocumentChangedEventArgs e)
        {
            // Each change notification starts a fresh budget for Execute re-entries.
            nestLevel = 0;
            if (e.GetDocument().IsFamilyDocument)
            {
                return;
            }

            // Undo and redo do not go through the deleted/added path; the whole map is rebuilt
            // from the elements' current user data instead.
            if (e.Operation == UndoOperation.TransactionUndone || e.Operation == UndoOperation.TransactionRedone)
            {
                Init(e.GetDocument());
                return;
            }

            if (e.Operation == UndoOperation.TransactionCommitted)
            {
                // Deleted ids are removed both as sources and as targets before added elements are
                // examined.
                foreach (ElementId elementId in e.GetDeletedElementIds())
                {
                    ElementDeleted(e.GetDocument(), elementId);
                }
                if (e.GetAddedElementIds().Count > 0)
                {
                    // ElementsAdded is an iterator, so nothing in it runs and the map is not
                    // updated until the raised event enumerates this sequence below.
                    IEnumerable<ElementId> registeredElements = ElementsAdded(e.GetDocument(), e.GetAddedElementIds());
                    Document doc = e.GetDocument();
                    // The work is deferred to a raised event with its own transaction, because the
                    // document cannot be modified from within the DocumentChanged notification.
                    Common.RevitEvent.Raise((UIApplication app) => {

                        using (Transaction t = new Transaction(doc))
                        {
                            t.Start("Update elements");
                            bool hadElements = false;
                            // Distinct keeps a parent shared by several added targets from being
                            // updated more than once.
                            foreach (ElementId ne in registeredElements.Distinct())
                            {                 
                                hadElements = true;
                                // Explicitly ignore all the nested updates
                                ElementUpdated(doc, ne, false);
                            }

                            // When no parent was found nothing was touched, so the transaction is
                            // rolled back instead of committed.
                            if (hadElements)
                            {
                                t.Commit();
                                nestLevel = 0; // Ignored updates can add transactions to the document
                            }
                            else
                            {
                                t.RollBack();
                            }   
                        }
                    });
                }
            }
        }

        /// <summary>
        /// The elements are updated whenever a host location is changed, or an element is added into the document
        /// </summary>
        /// <param name="data"></param>
        public void Execute(UpdaterData data)
        {
            // Execute runs at nestLevel 0, 1 and 2 and stops at 3. This allows at most three runs
            // between resets, so edits that trigger the updater again cannot loop.
            if (data.GetDocument().IsFamilyDocument || nestLevel > 2)
            {
                return;
            }
            nestLevel++;

            // Modified ids are also checked as targets: a changed element whose record names a
            // parent yields that parent, so the parent is applied to it again.
            IEnumerable<ElementId> addedElements = ElementsAdded(data.GetDocument(), data.GetModifiedElementIds());

            // Distinct streams and ElementsAdded is lazy, so each modified id is first updated as
            // a source. The map changes for the checked targets happen only when the loop reaches
            // the concatenated part.
            foreach (ElementId element in data.GetModifiedElementIds().Concat(addedElements).Distinct())
            {
                ElementUpdated(data.GetDocument(), element, false);
            }
        }

        /// <summary>
        /// Filter to detect all solid objects, which may be used as hosts
        /// </summary>
        /// <returns></returns>
        internal ElementFilter GetElementFilter()
        {
            // Only elements of these four classes are scanned by Init for records.
            return new ElementMulticlassFilter(new List<Type> { typeof(Wall), typeof(FamilyInstance), typeof(Floor), typeof(RoofBase) });
        }

        /// <summary>
        /// Adds new element synchronisation into the dictionary
        /// </summary>
        void AddInfo(Document doc, ElementSynchronisationInfo info)
        {
            Dictionary<ElementId, Dictionary<ElementId, ElementSynchronisationInfo>> source2target;
            // Creates the per-document dictionary and the per-source dictionary on demand.
            if (!SynchronisedElements.TryGetValue(doc, out source2target))
            {
                source2target = new Dictionary<ElementId, Dictionary<ElementId, ElementSynchronisationInfo>>();
                SynchronisedElements.Add(doc, source2target);
            }

            Dictionary<ElementId, ElementSynchronisationInfo> targets;
            if (!source2target.TryGetValue(info.ParentElement.ElementId(), out targets))
            {
                targets = new Dictionary<ElementId, ElementSynchronisationInfo>();
                source2target.Add(info.ParentElement.ElementId(), targets);
            }
            
            // Dictionary.Add throws if this target is already filed under the same parent.
            // ElementsAdded removes a re-parented target before re-adding it, and Init clears the
            // map first.
            targets.Add(info.TargetElement.ElementId(), info);
        }

        /// <summary>
        /// Checks added elements for potential syncronization info and returns any ID of hosts
        /// </summary>
        /// <param name="doc">Revit document</param>
        /// <param name="elementsIds">Checked elements</param>
        IEnumerable<ElementId> ElementsAdded(Document doc, ICollection<ElementId> elementsIds)
        {           
            // As an iterator method, this body runs only while the caller enumerates, and the
            // holder is disposed when enumeration ends.
            using (SolveriaUserData ud = new SolveriaUserData())
            {
                foreach (ElementId eid in elementsIds)
                {
                    Autodesk.Revit.DB.Element element = doc.GetElement(eid);
                    // Ids that no longer resolve to an element are skipped.
                    if (element != null)
                    {
                        element.BT_GetUserData(ud);
                        if (ud.HasElementSynchronization())
                        {
                            Dictionary<ElementId, Dictionary<ElementId, ElementSynchronisationInfo>> source2target;
                            if (!SynchronisedElements.TryGetValue(doc, out source2target))
                            {
                                source2target = new Dictionary<ElementId, Dictionary<ElementId, ElementSynchronisationInfo>>();
                                SynchronisedElements.Add(doc, source2target);
                            }

                            // The record lives on the checked element itself, so eid is the
                            // target.
                            ElementSynchronisationInfo sInfo = ud.GetElementSynchronization(eid.ToString());

                            bool found = false;
                            // Searches every source's list for an entry that already files this
                            // target.
                            foreach (var dict in source2target.Values)
                            {
                                foreach (var el in dict.Values)
                                {
                                    if (el.TargetElement.ElementId() == eid) // Is this element already recorded?
                                    {
                                        // A target whose source has changed is removed here and filed under its new source below
                                        if (sInfo.IsEnabled() && el.ParentElement.ElementId() == sInfo.ParentElement.ElementId())
                                        {
                                            // With the same parent and still enabled, the entry is
                                            // refreshed in place with the new record.
                                            dict[eid] = sInfo;
                                            found = true;
                                        }
                                        else
                                        {
                                            // Disabled or re-parented records drop out here; an
                                            // enabled one is re-added under its new parent by
                                            // AddInfo below.
                                            dict.Remove(eid);
                                        }

                                        // Breaking right after changing dict avoids advancing an
                                        // enumerator over a modified dictionary, which would
                                        // throw.
                                        break;
                                    }
                                }
                                // Only a refresh stops the outer search; after a removal, the
                                // other sources are still scanned.
                                if (found)
                                    break;
                            }

                            // Example: a target moved from parent A to parent B is removed from
                            // A's list above and then filed under B here.
                            if (!found && sInfo.IsEnabled())
                            {
                                AddInfo(doc, sInfo);
                            }

                            
                            if (sInfo.IsEnabled())
                            {
                                // Each enabled record yields its parent id, and callers pass that
                                // id to ElementUpdated so the new or changed target is aligned at
                                // once.
                                yield return sInfo.ParentElement.ElementId();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns -1 when the document or this id is not a known source, and -2 when the source
        /// element no longer exists. Otherwise it returns 0, including when an exception was
        /// swallowed.
        /// </summary>
        public int ElementUpdated(Document doc, ElementId elementId, bool created)
        {           
            Dictionary<ElementId, Dictionary<ElementId, ElementSynchronisationInfo>> source2target;
            if (!SynchronisedElements.TryGetValue(doc, out source2target))
            {
                return -1;
            }

            Dictionary<ElementId, ElementSynchronisationInfo> targets;
            if (!source2target.TryGetValue(elementId, out targets))
            {
                return -1;
            }
            
            Autodesk.Revit.DB.Element element = doc.GetElement(elementId);
            // When the source has vanished, targets flagged SyncExistence are deleted with it and
            // the source loses its entry in the map.
            if (element == null)
            {
                foreach (ElementSynchronisationInfo info in targets.Values)
                {
                    if (info.SyncExistence)
                    {
                        doc.Delete(info.TargetElement.ElementId());
                    }
                }

                source2target.Remove(elementId);
                return -2;
            }

            // Update all elements

            try
            {
                // Source values are read once and shared by every target below.
                var flipped = IsElementFlipped(element);
                var rotation = GetElementRotation(element);
                var inclination = GetElementInclination(element);
                var length = GetElementLength(element);
                var height = GetElementHeight(element);
                // In the hosted case, hostParam is the source's placement along its host and width
                // is its horizontal extent in the host's frame.
                var hosted = GetElementHostPrameter(element, out double hostParam, out double width, out bool hostFlipped);
                // All targets are handled inside one try block, so an exception from one target
                // leaves the rest of this list unprocessed.
                foreach (ElementSynchronisationInfo info in targets.Values)
                {
                    Autodesk.Revit.DB.Element target = doc.GetElement(info.TargetElement.ElementId());
                    // Targets that no longer exist are skipped but stay in the map.
                    if (target == null)
                    {
                        continue;
                    }

                    XYZ position;
                    if (hosted)
                    {
                        // PositionOrigin is read as a fraction across the source's width, measured
                        // from its centre: width 1.2 and origin 0.25 give 0.3 - 0.6 = -0.3, and a
                        // flipped host makes it +0.3. For an Opening the width is 0, so the
                        // distance is always 0.
                        var distance = info.PositionOrigin * width - width / 2;
                        if (hostFlipped)
                        {
                            distance = -distance;
                        }
                        // The distance is absolute along the host, so percentPortion is false.
                        position = GetElementPosition(element, hostParam + distance, false, info.PositionReference, info.PositionOriginZ);
                    }
                    else
                    {
                        // Unhosted sources take PositionOrigin as a fraction of their own curve, 0
                        // at its start and 1 at its end.
                        position = GetElementPosition(element, info.PositionOrigin, true, info.PositionReference, info.PositionOriginZ);
                    }
                    
                    if (info.SyncHeading)
                    {
                        // Offsets are added to the source values: rotation 1.0 rad with
                        // HeadingOffset 0.5 turns the target to 1.5 rad.
                        SetElementRotation(target, rotation + info.HeadingOffset);
                    }

                    if (info.SyncInclination)
                    {
                        SetElementInclination(target, inclination + info.InclinationOffset);
                    }

                    if (info.SyncLength)
                    {
                        SetElementLength(target, length);
                    }

                    if (info.SyncHeight)
                    {
                        SetElementHeight(target, height);
                    }

                    // The level is set only when the levels differ, and any failure is swallowed
                    // so the remaining properties are still synchronised.
                    if (info.SyncFloorIndex && target.LevelId != element.LevelId)
                    {
#pragma warning disable CA1031 // Do not catch general exception types
                        try
                        {
                            target.get_Parameter(BuiltInParameter.FAMILY_LEVEL_PARAM).Set(element.LevelId);
                        }
                        catch (Exception)
                        {
                            // Ignore everything, be happy that we get updated
                        }
#pragma warning restore CA1031 // Do not catch general exception types
                    }

                    if (info.SyncMirror)
                    {
                        // FlippedMirror inverts the source's flip state, so a mirrored pair stays
                        // opposite.
                        SetElementFlipped(target, info.FlippedMirror ? !flipped : flipped);
                    }
                            
                    // Offsets are stored per axis and converted through ToInternalXYZ before use.
                    XYZ positionOffset = new Point3D(info.PositionOffsetX, info.PositionOffsetY, info.PositionOffsetZ).ToInternalXYZ();

                    // Cartesian mode adds the offset in model axes, so the source's heading does
                    // not affect it.
                    if (info.SyncPosition == TPositionSynchronisation.EPositionSyncCartesian)
                    {
                        position += positionOffset;
                        SetElementPosition(target, position);
                    }
                    else if (info.SyncPosition == TPositionSynchronisation.EPositionSyncPlane)
                    {
                        // Plane mode turns the offset with the source: the Z rotation by heading
                        // is applied first, then the X rotation by inclination. Example: offset
                        // (1,0,0) with heading π/2 and inclination 0 gives (0,1,0).
                        XYZ offset = Transform.CreateRotation(XYZ.BasisX, inclination).Multiply(Transform.CreateRotation(XYZ.BasisZ, rotation)).OfPoint(positionOffset);
                        position += offset;
                        SetElementPosition(target, position);
                    }
                    else if (info.SyncPosition == TPositionSynchronisation.EPositionSyncElevation)
                    {
                        // Elevation mode copies only the computed height; the offset is not
                        // applied, and X and Y stay where they are.
                        SetElementElevation(target, position.Z);
                    }
                }
            }
#pragma warning disable CA1031 // Do not catch general exception types
            catch (Exception)
            {
                // Ignore everything, be happy that we get updated
            }
#pragma warning restore CA1031 // Do not catch general exception types
            return 0;
        }

        /// <summary>
        /// Height goes to a different built-in parameter for each class; elements of other classes
        /// are left alone.
        /// </summary>
        private void SetElementHeight(Autodesk.Revit.DB.Element target, double height)
        {
            if (target is FamilyInstance fi)
            {
                fi.get_Parameter(BuiltInParameter.INSTANCE_ELEVATION_PARAM).Set(height);
                return;
            }
            else if (target is Wall wall)
            {
                wall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).Set(height);
                return;
            }
            else if (target is Floor floor)
            {
                floor.get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM).Set(height);
                return;
            }
        }

        private void SetElementLength(Autodesk.Revit.DB.Element target, double length)
        {
            // Family instances use their length parameter when present. One without it is not
            // changed at all, because the curve branch is not reached.
            if (target is FamilyInstance fi)
            {
                var par = fi.get_Parameter(BuiltInParameter.INSTANCE_LENGTH_PARAM);
                if (par != null)
                {
                    par.Set(length);
                    return;
                }
            }
            else if (target.Location is LocationCurve lc && lc.Curve is Line line)
            {
                // The line is evaluated at raw parameter length and rebuilt from its unchanged
                // start point to that point. Curves other than lines are left alone.
                var pt = line.Evaluate(length, false);
                lc.Curve = Line.CreateBound(line.GetEndPoint(0), pt);
            }
        }

        private void SetElementFlipped(Autodesk.Revit.DB.Element target, bool v)
        {
            // Flips only when the state differs, since Flip and flipFacing toggle the state rather
            // than set it.
            if (target is Wall wall)
            {
                if (wall.Flipped != v)
                {
                    wall.Flip();
                    return;
                }
            }
            else if (target is FamilyInstance fi)
            {
                if (fi.FacingFlipped != v)
                {
                    fi.flipFacing();
                }
            }
        }

        private void SetElementHostParameter(Autodesk.Revit.DB.Element target, double v)
        {
        }

        /// <summary>
        /// Returns true and fills the outputs only for a family instance with a host, or for an
        /// opening in a wall located by a curve. Otherwise all outputs stay zero or false.
        /// </summary>
        private bool GetElementHostPrameter(Autodesk.Revit.DB.Element element, out double hostParam, out double width, out bool hostFlipped)
        {
            hostParam = 0;
            width = 0;
            hostFlipped = false;

            if (element is FamilyInstance fi)
            {
                if (fi.Host != null)
                {
                    hostParam = fi.HostParameter;
                    double rot = GetElementRotation(fi.Host);

                    // Rotating by minus the host's heading lines the host up with the X axis, so
                    // the X extents below run along the host.
                    var trans = Transform.CreateRotation(XYZ.BasisZ, -rot);
                    var cut = fi.BT_GetCutHoleBoundary(trans);

                    // A Min.X of double.MaxValue marks an empty cut-hole box, so the bounding box
                    // of the whole geometry in the same frame is used instead.
                    if (cut.Min.X == double.MaxValue)
                    {
                        cut = fi.get_Geometry(new Options()).GetTransformed(trans).GetBoundingBox();
                    }

                    var loc = trans.OfPoint((element.Location as LocationPoint).Point);
                    // Moves hostParam from the insertion point to the box centre: location X 5.0
                    // and box 4.4..6.0 give centre 5.2, offset 0.2 and width 1.6.
                    double offset = (cut.Max.X + cut.Min.X) / 2 - loc.X;

                    hostParam += offset;
                    width = cut.Max.X - cut.Min.X;

                    if (fi.Host is Wall wall)
                    {
                        hostFlipped = wall.Flipped;
                    }

                    return true;
                }
            }
            else if (element is Opening opening)
            {
                if (opening.Host != null && opening.Host is Wall w) // Other hosts placement are not supported yet
                {
                    // The centre of the opening's boundary rectangle is dropped to the height of
                    // the wall curve's start, so DistanceTo measures only in plan.
                    var center = (opening.BoundaryRect[0] + opening.BoundaryRect[1]) / 2;
                    if (opening.Host.Location is LocationCurve lc)
                    {
                        center = new XYZ(center.X, center.Y, lc.Curve.GetEndPoint(0).Z);
                        // hostParam is the plan distance from the wall start, and width stays 0
                        // for openings.
                        hostParam = center.DistanceTo(lc.Curve.GetEndPoint(0));
                        return true;
                    }
                }                        
            }

            return false;
        }
        
        /// <summary>
        /// Counts Execute runs since the last reset; it is shared by Execute,
        /// ProcessDocumentChanged and the raised event handler.
        /// </summary>
        private int nestLevel = 0;

        /// <summary>
        /// Forgets aElement both as a source and as a target in every source's list. Its targets
        /// are not deleted, and the result is always 0.
        /// </summary>
        public int ElementDeleted(Document doc, ElementId aElement)
        {            
            Dictionary<ElementId, Dictionary<ElementId, ElementSynchronisationInfo>> source2target;
            if (!SynchronisedElements.TryGetValue(doc, out source2target))
            {
                return 0;
            }

            source2target.Remove(aElement);
            foreach (var dict in source2target.Values)
            {
                dict.Remove(aElement);
            }
            return 0;
        }

        /// <summary>
        /// Rotation of line in XY projection, i.e. ignoreing Z offset
        /// </summary>
        /// <param name="lc"></param>
        /// <returns></returns>
        private double LocationCurveRotation(LocationCurve lc)
        {
            XYZ a, b;
            // Bound curves use their end points, and unbound ones are sampled at raw parameters 0
            // and 1.
            if (lc.Curve.IsBound)
            {
                a = lc.Curve.GetEndPoint(0);
                b = lc.Curve.GetEndPoint(1);
            }
            else
            {
                a = lc.Curve.Evaluate(0, false);
                b = lc.Curve.Evaluate(1, false);
            }

            return VectAngle(b, a);
        }

        /// <summary>
        /// Rotation in XY projection, i.e. ignoreing Z offset
        /// </summary>
        /// <param name="b"></param>
        /// <param name="a"></param>
        /// <returns></returns>
        private double VectAngle(XYZ b, XYZ a = null)
        {
            if (a == null) a = new XYZ();
            // Gives the plan angle of b - a in (-π, π]: a (0,0,0) and b (0,1,5) give π/2.
            return Math.Atan2(b.Y - a.Y, b.X - a.X);
        }

        private bool IsElementFlipped(Autodesk.Revit.DB.Element element)
        {
            if (element is Wall)
            {
                return (element as Wall).Flipped;
            }

            if (element is FamilyInstance fi)
            {
                // A family instance counts as flipped when its host, checked recursively, is
                // flipped; its own facing flip is not read.
                if (fi.Host != null && IsElementFlipped(fi.Host))
                {
                    return true;
                }                
            }

            return false;
        }

        private double GetElementRotation(Autodesk.Revit.DB.Element element)
        {
            if (element is Wall wall)
            {
                var lc = wall.Location as LocationCurve;
                double val = LocationCurveRotation(lc);
                if (wall.Flipped)
                {
                    val = val - Math.PI; // Flip wall direction, to calculate alghorithm
                    // Negative results are wrapped by 2π, so π/4 on a flipped wall becomes -3π/4
                    // and then 5π/4. Unflipped walls keep the (-π, π] range of Atan2.
                    if (val < 0)
                    {
                        val += 2 * Math.PI;
                    }
                }

                return val;
            }

            if (element is FamilyInstance fi)
            {
                // Hosted instances take their host's heading, and free ones use the plan angle of
                // their hand orientation.
                if (fi.Host != null)
                {
                    return GetElementRotation(fi.Host);
                }                
                else
                {
                    return VectAngle(fi.HandOrientation);
                }
            }

            if (element is BeamSystem bs)
            {
                return VectAngle(bs.Direction);
            }

            // Openings take their host's heading.
            if (element is Opening od)
            {
                return GetElementRotation(od.Host);
            }

            if (element is View v)
            {
                return VectAngle(v.ViewDirection);
            }

            // Elements of other classes report 0.
            return 0;
        }

        private double GetElementInclination(Autodesk.Revit.DB.Element element)
        {
            if (element is FamilyInstance fi)
            {
                // Inclination is the tilt of the instance's Z axis about X: up (0,0,1) gives 0,
                // and up (0,-1,0) gives π/2.
                var up = fi.GetTransform().BasisZ;
                return Math.Atan2(-up.Y, up.Z); // Turn about the X axis
            }

            return 0; // Ignore everything else for now
        }

#pragma warning disable CA1822 // Mark members as static
        private double GetElementLength(Autodesk.Revit.DB.Element element)
        {
            // The length parameter wins when present; otherwise curve-located elements report the
            // curve length, and anything else reports 0.
            if (element is FamilyInstance fi)
            {
                var par = fi.get_Parameter(BuiltInParameter.INSTANCE_LENGTH_PARAM);
                if (par != null)
                {
                    return par.AsDouble();
                }
            }

            if (element.Location is LocationCurve lc)
            {
                return lc.Curve.Length;
            }

            return 0;
        }

        private double GetElementHeight(Autodesk.Revit.DB.Element element)
        {
            if (element is FamilyInstance fi)
            {
                var val = fi.get_Parameter(BuiltInParameter.INSTANCE_ELEVATION_PARAM).AsDouble();
                // An elevation of exactly 0 is replaced by a measured height: top minus base level
                // offset, with a missing one counted as 0, raised to the cut-hole box's Z extent
                // if that is larger. Offsets 3.0 and 0 with a box 2.1 tall give 3.0.
                if (val == 0)
                {
                    BoundingBoxXYZ cut;
                    try
                    {
                        // If reading the cut-hole box throws, the instance's model bounding box is
                        // used instead.
                        cut = fi.BT_GetCutHoleBoundary(null);
                    }
#pragma warning disable CA1031 // Do not catch general exception types
                    catch (Exception)
#pragma warning restore CA1031 // Do not catch general exception types
                    {
                        cut = fi.get_BoundingBox(null);
                    }

                    val = (fi.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM)?.AsDouble() ?? 0) - (fi.get_Parameter(BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM)?.AsDouble() ?? 0);
                    var heightCut = cut.Max.Z - cut.Min.Z;

                    if (val < heightCut)
                    {
                        val = heightCut;
                    }
                }

                return val;
            }
            
            if (element is Wall wall)
            {
                return wall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).AsDouble();
            }
            
            if (element is Floor floor)
            {
                return floor.get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM).AsDouble();
            }

            return 0;
        }
#pragma warning restore CA1822 // Mark members as static

        /// <summary>
        /// Returns the point on an element that synchronisation measures from. portion is a
        /// fraction along a curve when percentPortion is true and a distance otherwise. reference
        /// selects a line across a wall's width, and zPortion lifts the result by that share of the
        /// element's height.
        /// </summary>
        private XYZ GetElementPosition(Autodesk.Revit.DB.Element element, double portion, bool percentPortion, int reference, double zPortion)
        {
            XYZ res = null;

            // A hosted instance takes its position from its host with the same portion, but keeps
            // its own Z when it has a location point.
            if (element is FamilyInstance fi && fi.Host != null)
            {
                // Don't offset elements on floor levels
                if (fi.Host.Location is LocationCurve lc1)
                {
                    // Shifts portion by the host curve's start parameter before it is measured
                    // along the host.
                    portion -= lc1.Curve.GetEndParameter(0);
                }

                // zPortion is passed as 0 so the host's height is not added here; it is applied
                // once at the end with this element's own height.
                XYZ hostLocation = GetElementPosition(fi.Host, portion, percentPortion, reference, 0);

                // Preserve original elevation if required
                if (element.Location is LocationPoint lp)
                {
                    hostLocation = new XYZ(hostLocation.X, hostLocation.Y, lp.Point.Z);
                }
                
                res = hostLocation;
            }

            if (res == null)
            {
                if (element.Location is LocationPoint lp)
                {
                    // Point-located elements use their point, and portion and reference are
                    // ignored.
                    res = lp.Point;
                }
                else if (element.Location is LocationCurve lc)
                {
                    double width = 0;
                    bool flipped = false;
                    if (element is Wall w)
                    {
                        width = w.WallType.Width;
                        flipped = w.Flipped;
                    }

                    double offset = 0;
                    // reference is a percentage across the wall width, with 50 on the location
                    // line: width 0.3 with reference 0 gives offset 0.15, and reference 100 gives
                    // -0.15. A flipped wall negates the offset, EReference leaves it at 0, and
                    // non-walls have width 0.
                    if (reference != (int)TPositionReference.EReference) // Default Position
                    {
                        offset = (50 - reference) * width / 100; // Save lines calculation by assuming that 0 is wall exterior face. In such case, 50 is this line
                        if (flipped)
                        {
                            offset = -offset;
                        }
                    }

                    res = VectPosition(lc.Curve.GetEndPoint(0), lc.Curve.GetEndPoint(1), portion, percentPortion, offset);
                }
                else
                {
                    // Elements with neither a point nor a curve use the bounding box centre in
                    // plan, at the box's lowest Z.
                    var box = element.get_BoundingBox(null);
                    res = (box.Min + box.Max) / 2;
                    res = new XYZ(res.X, res.Y, box.Min.Z);
                }
            }

            // Adjust elevation
            if (zPortion != 0)
            {
                // Example: zPortion 0.5 on an element 3.0 high raises the point by 1.5.
                res += new XYZ(0, 0, zPortion * GetElementHeight(element));
            }

            return res;
        }

        private XYZ VectPosition(XYZ a, XYZ b, double portion, bool percentPortion, double reference)
        {
            XYZ res = a;
            var dir = b - a;

            if (percentPortion)
            {
                res += portion * dir;
            }

            dir = dir.Normalize();

            if (!percentPortion)
            {
                res += portion * dir;
            }

            if (reference != 0)
            {
                dir = new XYZ(dir.Y, -dir.X, 0);
                res += reference * dir;
            }

            return res;
        }

        private bool IsAlmostEqual(double a, double b)
        {
            // Uses an absolute tolerance of 1e-9, applied to angles and elevations alike.
            return Math.Abs(a - b) < 1e-9;
        }

        private void SetElementRotation(Autodesk.Revit.DB.Element element, double rotation)
        {
            // Turns by the difference about a vertical axis through the element's reference point:
            // current 0.2 and wanted 0.5 give a turn of 0.3.
            var thisRot = GetElementRotation(element);

            if (!IsAlmostEqual(thisRot, rotation))
            {
                element.Location.Rotate(Line.CreateUnbound(GetElementPosition(element, 0, false, (int)TPositionReference.EReference, 0), XYZ.BasisZ), rotation - thisRot);
            }
        }

        private void SetElementInclination(Autodesk.Revit.DB.Element element, double inclination)
        {
            // Works like SetElementRotation, but about a horizontal axis parallel to X.
            var thisIncl = GetElementInclination(element);

            if (!IsAlmostEqual(thisIncl, inclination))
            {
                element.Location.Rotate(Line.CreateUnbound(GetElementPosition(element, 0, false, (int)TPositionReference.EReference, 0), XYZ.BasisX), inclination - thisIncl);
            }
        }

        private void SetElementPosition(Autodesk.Revit.DB.Element element, XYZ position)
        {
            var thisPos = GetElementPosition(element, 0, false, (int)TPositionReference.EReference, 0);

            if (!thisPos.IsAlmostEqualTo(position)) // Precision issues can trigger too extensive updates, caused post sync bump
            {
                // Point locations are assigned directly, and other locations are moved by the
                // difference.
                if (element.Location is LocationPoint lp)
                {
                    lp.Point = position;
                }
                else
                {
                    element.Location.Move(position - thisPos);
                }
            }
        }

        private void SetElementElevation(Autodesk.Revit.DB.Element element, double elevation)
        {
            var thisPos = GetElementPosition(element, 0, false, (int)TPositionReference.EReference, 0);

            // Only Z changes; X and Y of the reference point are kept.
            if (!IsAlmostEqual(thisPos.Z, elevation))
            {
                var newPos = new XYZ(thisPos.X, thisPos.Y, elevation);
                if (element.Location is LocationPoint lp)
                {
                    lp.Point = newPos;
                }
                else
                {
                    element.Location.Move(newPos - thisPos);
                }
            }
        }

        public UpdaterId GetUpdaterId() {
            return updaterID;
        }

	    public ChangePriority GetChangePriority() {
		    // Revit orders updaters by this priority group.
		    return ChangePriority.FloorsRoofsStructuralWalls;
	    }

	    public string GetUpdaterName() {
		    return "Element Synchroniser";
	    }

	    public string GetAdditionalInformation() {
		    return "Automatically synchronises positions of requested elements to their hosts";
	    }
    }
}
