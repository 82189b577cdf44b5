/*
 * Wall geometry of the anchor computation: its face polygons.
 */
using System.Collections.Generic;

namespace torderel.Model.Entity
{
    public class Geometry
    {
        public List<Polygon> Polygons { get; set; }
    }
}
