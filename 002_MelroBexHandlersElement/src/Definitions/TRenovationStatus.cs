/*
 * Undefined is -1, so a zero-initialized field reads as New, not Undefined.
 */
namespace MelroBex.Handlers.Element.Definitions
{
    public enum TRenovationStatus
    {
        New = 0,
        Existing = 1,
        Demolished = 2,
        Undefined = -1
    }
}
