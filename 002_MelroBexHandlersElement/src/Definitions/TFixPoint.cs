namespace MelroBex.Handlers.Element.Definitions
{
    public enum TFixPoint
    {
        EFixPointBegin = 0,  // Middle point of the overlapping: Beginning side
        EFixPointCenter = 1, // Middle point of the overlapping: Centerline 
        EFixPointEnd = 2    // Middle point of the overlapping: Ending side  
    }
}
