using Autodesk.Revit.DB;

namespace Solveria.Common
{
    /// <summary>
    /// Conversions of Revit's internal quantities to metric units
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Square feet to square metres
        /// </summary>
        public static double CovertToM2(double value)
        {
            return UnitUtils.ConvertFromInternalUnits(value, UnitTypeId.SquareMeters);
        }

        /// <summary>
        /// Cubic feet to cubic metres
        /// </summary>
        public static double CovertToM3(double value)
        {
            return UnitUtils.ConvertFromInternalUnits(value, UnitTypeId.CubicMeters);
        }
    }
}
