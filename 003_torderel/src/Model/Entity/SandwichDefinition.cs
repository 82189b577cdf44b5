namespace torderel.Model.Entity
{
    /// <summary>
    /// A wall type's insulation system and its anchor; Id is the wall type's element id.
    /// </summary>
    public class SandwichDefinition
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string InsulationType { get; set; }

        public string UnderlayType { get; set; }

        public string AnchorName { get; set; }

        public string MontageType { get; set; }

        public double Rpanel { get; set; }

        public double Rjoint { get; set; }

        public double Nrk { get; set; }

        public int SystemKlasse { get; set; }

        public double EticsDensity { get; set; }

        public int AnchorSchema { get; set; }
    }
}
