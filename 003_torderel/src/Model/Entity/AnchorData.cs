using System.Collections.Generic;

namespace torderel.Model.Entity
{
    /// <summary>
    /// The anchor computation's input and result: wind conditions, sandwich definitions and the
    /// wall geometry.
    /// </summary>
    public class AnchorData
    {
        public double WindSpeed { get; set; }

        public int WindCategory { get; set; }

        public int TerrainCategory { get; set; }

        public double TerrainDistance { get; set; }

        public double TerrainAltitude { get; set; }

        public double SiteCoastDistance { get; set; }

        public double SiteUrbanAreaDistance { get; set; }

        public List<SandwichDefinition> SandwichDefinitions { get; set; }

        public Geometry Geometry { get; set; }
    }
}
