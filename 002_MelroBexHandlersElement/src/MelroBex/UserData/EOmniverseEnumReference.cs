namespace MelroBex.UserData
{
    public enum TPositionReference
    {
        EReference = -9999,  // Origin used (not in c++ enum?)
        EInterior = 0,       // Inner line
        ECenter = 50,        // Axis
        EExterior = 100      // Outer line
    }

    public enum TPositionSynchronisation
    {
        EPositionSyncNo        = 0,   // No syncronisation
        EPositionSyncCartesian = 1,   // SYNCHRONIZED_POSITION X,Y,Z
        EPositionSyncPlane     = 2,   // SYNCHRONIZED_POSITION X,Y
        EPositionSyncElevation = 3
	}
}
