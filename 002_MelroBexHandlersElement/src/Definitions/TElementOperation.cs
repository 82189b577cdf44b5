/*
 * Single-bit values that TElementType attributes combine with |; for example, List | Get is 3.
 */
namespace MelroBex.Handlers.Element.Definitions
{
    public enum TElementOperation
    {
        List = 1 << 0,
        Get = 1 << 1,
        Modify = 1 << 2,
        Create = 1 << 3,
        Delete = 1 << 4,

        ESyncPosition = 1 << 5,		// walls, wallholes
    }
}
