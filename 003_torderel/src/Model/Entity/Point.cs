/*
 * A vertex or normal vector given by three coordinates.
 */
namespace torderel.Model.Entity
{
    public class Point
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }
    }
}
