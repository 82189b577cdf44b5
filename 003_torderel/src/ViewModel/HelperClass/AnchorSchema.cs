/*
 * Holds one anchor schema's number, its one-letter code and its display name.
 */
using System;
using Solveria.Common.UserData;

namespace torderel.ViewModel.HelperClass
{
    public class AnchorSchema
    {
        public int Index { get; set; }

        public char Character { get; set; }

        public string Name { get; set; }
    }
}
