namespace Solveria.Common.UserData
{
    /// <summary>
    /// An anchor a wall type offers for its insulation system, as listed under "anchors" in the
    /// type's user data. Forces are in kN; Schema is 0 (T), 1 (W) or 2 (P).
    /// </summary>
    public class Anchor
    {
        public string Name { get; set; }

        public string Montage { get; set; }

        public double Rpanel { get; set; }

        public double Rjoint { get; set; }

        public double InSituForce { get; set; }

        public double Nrk { get; set; }

        public int SystemKlasse { get; set; }

        public double EticsDensity { get; set; }

        public int Schema { get; set; }
    }
}
