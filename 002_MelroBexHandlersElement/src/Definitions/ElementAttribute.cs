using System;

namespace MelroBex.Handlers.Element.Definitions
{
    // What the core may do with an element type: its name, operations and feature numbers.
    [AttributeUsage(AttributeTargets.Field)]
    public class ElementAttribute : Attribute
    {
        public ElementAttribute(string name) { Name = name; }

        public string Name { get; }

        public TElementOperation ElementOperations { get; set; }

        public int[] Features { get; set; }
    }
}
