/*
 * Contract for handlers: given a TElementType, return a TElementOperation flag combination.
 */
namespace MelroBex.Handlers.Element.Definitions
{
    public interface IElementHandlerBase
    {
        TElementOperation GetFeatures(TElementType aType);
    }
}
