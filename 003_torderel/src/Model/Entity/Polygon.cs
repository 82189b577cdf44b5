using System.Collections.Generic;
using System.Xml.Serialization;

namespace torderel.Model.Entity
{
    /// <summary>
    /// One face region: its outline and holes, and the computed wind loads (kN/m²) or anchor
    /// density (pieces per m²).
    /// </summary>
    public class Polygon
    {
        public int SandwichDefinitionId { get; set; }

        public Point Normal { get; set; }

        [XmlElement("Outline", typeof(Outline))]
        [XmlElement("Hole", typeof(Hole))]
        public List<Polyline> Polylines { get; set; } = new List<Polyline>();

        public double WindLoad { get; set; }

        public double WindLoadPush { get; set; }

        public int LoadNumber { get; set; }

        public int AnchorDensity { get; set; }
    }
}
