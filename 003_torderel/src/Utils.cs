using System.Linq;
using Autodesk.Revit.DB;

namespace torderel
{
    public static class Utils
    {
        private const double METERS_PER_FOOT = 0.3048;

        /// <summary>
        /// Converts Revit's internal length (feet) to metres.
        /// </summary>
        public static double ToMeters(double feet)
        {
            return feet * METERS_PER_FOOT;
        }

        /// <summary>
        /// Converts metres back to Revit's internal length (feet), the inverse of ToMeters.
        /// </summary>
        public static double ToFeet(double meters)
        {
            return meters / METERS_PER_FOOT;
        }

        /// <summary>
        /// The id of the first element of type T with the given name, or null when there is none.
        /// </summary>
        public static ElementId FindElementIdByName<T>(Document doc, string name) where T : Element
        {
            return new FilteredElementCollector(doc)
                .OfClass(typeof(T))
                .Where(x => x.Name == name)
                .Select(x => x.Id)
                .FirstOrDefault();
        }
    }
}
