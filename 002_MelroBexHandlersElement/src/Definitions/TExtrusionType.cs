/*
 * Extrusion shape selector with explicit values: Rectangular is 0, so it is the default, and
 * Circular is 1.
 */
namespace MelroBex.Handlers.Element.Definitions
{
    public enum TExtrusionType
    {
        Rectangular = 0,
        Circular = 1,
    }
}
