/*
 * Relation kinds with implicit values 0 to 4, so reordering the members changes their numbers.
 */
namespace MelroBex.Handlers.Element.Definitions
{
    public enum TRelationType
    {
        Begin,
        End,
        ReferenceLine,           // ReferenceLine
        ReferenceLineEndpoints,  // ReferenceSegment
        Intersection,            // Cross
    }
}
