using MelroBex.Handlers;

namespace MelroBex.UserData
{
    // How a target element follows its parent (host); read from the "elementSynchronization" object (camelCase keys).
    public class ElementSynchronisationInfo
    {
        public TStringId ParentElement;
        public TStringId TargetElement;

        public bool SyncExistence;
        public bool SyncHeading;
        public bool SyncInclination;
        public bool SyncLength;
        public bool SyncHeight;
        public bool SyncFloorIndex;
        public bool SyncMirror;
        public bool FlippedMirror;

        public double PositionOrigin;
        public double PositionOriginZ;
        public double HeadingOffset;
        public double InclinationOffset;
        public double PositionOffsetX;
        public double PositionOffsetY;
        public double PositionOffsetZ;

        public int PositionReference = (int)TPositionReference.EReference;
        public TPositionSynchronisation SyncPosition;

        // A parent is named and at least one kind of synchronisation is switched on.
        public bool IsEnabled()
        {
            return ParentElement.ToString() != "" && (SyncExistence || SyncHeading || SyncInclination || SyncLength || SyncHeight
                || SyncFloorIndex || SyncMirror || SyncPosition != TPositionSynchronisation.EPositionSyncNo);
        }
    }
}
