/*
 * Three-state boolean values, where Unknown = 2 sits outside the false/true pair.
 */
namespace MelroBex.Handlers.Element.Definitions
{
    internal enum TBool3Values
    {
        False = 0,
        True = 1,
        Unknown = 2
    }
}
