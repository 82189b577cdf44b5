/*
 * Element kinds for the handlers, each tagged with an Element attribute that carries a string
 * matching the member name, its TElementOperation flags and, for some kinds, an integer Features
 * list. Every kind but Unknown carries List, Get, Modify, Create and Delete, which sum to 31, and
 * Wall alone adds ESyncPosition, for 63.
 */
namespace MelroBex.Handlers.Element.Definitions
{
    public enum TElementType
    {
        /// <summary>
        /// Unknown is 0, so it is also the value of any zero-initialized TElementType field.
        /// </summary>
        [Element("Unknown", ElementOperations = TElementOperation.List)]
        Unknown,
        [Element("Wall", ElementOperations = TElementOperation.List | TElementOperation.Get | TElementOperation.Modify | TElementOperation.Create | TElementOperation.Delete | TElementOperation.ESyncPosition, Features = new int[] { 5, 12, 16, 36, 46, 37, 52 })]
        Wall,
        [Element("Slab", ElementOperations = TElementOperation.List | TElementOperation.Get | TElementOperation.Modify | TElementOperation.Create | TElementOperation.Delete, Features =  new int[] { 5, 12, 16, 37, 52 })]
        Slab,
        /// <summary>
        /// Column, Window, Lamp and Object give no Features list in their attribute.
        /// </summary>
        [Element("Column", ElementOperations = TElementOperation.List | TElementOperation.Get | TElementOperation.Modify | TElementOperation.Create | TElementOperation.Delete)]
        Column,
        [Element("Beam", ElementOperations = TElementOperation.List | TElementOperation.Get | TElementOperation.Modify | TElementOperation.Create | TElementOperation.Delete ,Features = new int[] { 5, 7, 12, 16, 37, 45, 52 })]
        Beam,
        [Element("Roof", ElementOperations = TElementOperation.List | TElementOperation.Get | TElementOperation.Modify | TElementOperation.Create | TElementOperation.Delete, Features = new int[] { 5, 12, 16, 37, 52 })]
        Roof,
        [Element("Shell", ElementOperations = TElementOperation.List | TElementOperation.Get | TElementOperation.Modify | TElementOperation.Create | TElementOperation.Delete, Features = new int[] { 5, 12, 16, 44, 37, 52 })]
        Shell,
        [Element("Door", ElementOperations = TElementOperation.List | TElementOperation.Get | TElementOperation.Modify | TElementOperation.Create | TElementOperation.Delete, Features = new int[] { 5, 12, 16, 52 })]
        Door,
        [Element("Window", ElementOperations = TElementOperation.List | TElementOperation.Get | TElementOperation.Modify | TElementOperation.Create | TElementOperation.Delete)]
        Window,
        [Element("Skylight", ElementOperations = TElementOperation.List | TElementOperation.Get | TElementOperation.Modify | TElementOperation.Create | TElementOperation.Delete, Features = new int[] { 5, 12, 16, 49, 52 })]
        Skylight,
        [Element("Lamp", ElementOperations = TElementOperation.List | TElementOperation.Get | TElementOperation.Modify | TElementOperation.Create | TElementOperation.Delete)]
        Lamp,
        [Element("Object", ElementOperations = TElementOperation.List | TElementOperation.Get | TElementOperation.Modify | TElementOperation.Create | TElementOperation.Delete)]
        Object,

        /// <summary>
        /// The members above take implicit values 0 to 11, so ElementsCount equals their count. A
        /// member inserted before this line would get 12 and clash with it. Reordering members
        /// changes every later value.
        /// </summary>
        ElementsCount = 12
    }
}
