using System.Collections.Generic;

namespace torderel.Model.Entity
{
    /// <summary>
    /// A closed loop of vertices in metres, with no repeat of the first vertex at the end.
    /// </summary>
    public class Polyline : List<Point>
    {
    }

    public class Outline : Polyline
    {
    }

    public class Hole : Polyline
    {
    }
}
