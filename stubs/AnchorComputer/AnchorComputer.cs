// Stand-in for the native anchor computation library: wind loads after EN 1991-1-4 and anchor densities, only the AC_* members the add-in calls.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using torderel.Model.Entity;

namespace torderel.Model.ExternalComputer
{
    public static class AnchorComputer
    {
        private const int WIND_AREA_V = 4;
        private const double MAX_HEIGHT = 38.0;          // m
        private const double AIR_DENSITY = 1.25;         // kg/m³
        private const double CPE_PRESSURE = 0.8;         // zone D
        private const double CPE_SUCTION = 1.2;          // zone A, taken as a positive value
        private const double GAMMA_Q = 1.5;              // wind load factor
        private const double GAMMA_M = 2.0;              // anchor resistance factor

        private static readonly string[] cities = { "Praha", "Brno", "Ostrava", "Plzeň", "České Budějovice", "Liberec", "Jihlava", "Sněžka" };
        private static readonly int[] cityWindAreas = { 2, 2, 2, 2, 1, 3, 3, 5 };

        private static readonly string[] windAreas = { "I", "II", "III", "IV", "V" };
        private static readonly double[] basicWindSpeeds = { 22.5, 25.0, 27.5, 30.0, 36.0 };  // m/s

        // Terrain categories 0 to IV: name, roughness length z0 and minimum height zmin in m.
        private static readonly string[] terrains = { "0", "I", "II", "III", "IV" };
        private static readonly double[] roughnessLengths = { 0.003, 0.01, 0.05, 0.3, 1.0 };
        private static readonly double[] minimumHeights = { 1, 1, 2, 5, 10 };
        private static readonly string[] terrainDescriptions =
        {
            "Sea or coastal area exposed to the open sea",
            "Lakes or flat area with negligible vegetation and without obstacles",
            "Area with low vegetation and isolated obstacles at least 20 obstacle heights apart",
            "Area with regular cover of vegetation or buildings, or isolated obstacles at most 20 obstacle heights apart",
            "Area in which at least 15 % of the surface is covered with buildings over 15 m high on average"
        };

        private static string reportsDir = "";
        private static string region = "";
        private static string language = "";
        private static string standard = "";
        private static bool reportEnabled;
        private static IntPtr descriptionPtr = IntPtr.Zero;
        private static IntPtr reportNamePtr = IntPtr.Zero;

        public static void AC_Init(string reportsDirectory, string imageDirectory)
        {
            reportsDir = reportsDirectory;
        }

        public static void AC_SetRegion(string regionCode)
        {
            region = regionCode;
        }

        public static void AC_SetLanguage(string languageCode)
        {
            language = languageCode;
        }

        public static void AC_SetStandardByCode(string standardCode)
        {
            standard = standardCode;
        }

        public static void AC_SetComputationReportEnabled(bool enabled, int reportType)
        {
            reportEnabled = enabled;
        }

        public static void AC_GetCitiesList(out string[] list)
        {
            list = (string[])cities.Clone();
        }

        public static void AC_GetWindAreaCategoryList(out string[] list)
        {
            list = (string[])windAreas.Clone();
        }

        /// <summary>
        /// The Czech list has no category 0, so there index 0 is category I.
        /// </summary>
        public static void AC_GetTerrainCategoryList(out string[] list)
        {
            list = terrains.Skip(FirstTerrain()).ToArray();
        }

        public static IntPtr AC_GetTerrainCategoryDescriptionUni(int index)
        {
            Marshal.FreeHGlobal(descriptionPtr);
            descriptionPtr = Marshal.StringToHGlobalUni(terrainDescriptions[index + FirstTerrain()]);
            return descriptionPtr;
        }

        /// <summary>
        /// The 1-based wind area of the city, or 0 for an index outside the list.
        /// </summary>
        public static int AC_GetWindAreaCategoryForCity(int cityIndex)
        {
            if (cityIndex < 0 || cityIndex >= cities.Length) return 0;
            return cityWindAreas[cityIndex];
        }

        public static IntPtr AC_GetLastSuccessfulReportFileName()
        {
            return reportNamePtr;
        }

        /// <summary>
        /// Reads AnchorData XML (UTF-8), sets every polygon's WindLoad (pressure) and WindLoadPush
        /// (suction) in kN/m² and every sandwich polygon's AnchorDensity, and writes the result XML
        /// into xmlOutput. Returns 0 or a negative error code.
        /// </summary>
        public static int AC_Compute(byte[] xmlInput, StringBuilder xmlOutput, uint xmlOutputLength, byte[] reportFileName, uint reportFileNameLength)
        {
            AnchorData data;
            try
            {
                data = WriteToXml.DeserializeFromString<AnchorData>(Encoding.UTF8.GetString(xmlInput));
            }
            catch (Exception)
            {
                return -30;
            }
            if (data.Geometry == null || data.Geometry.Polygons == null || data.Geometry.Polygons.Count == 0) return -1;
            if (data.WindCategory < 0 || data.WindCategory >= windAreas.Length) return -3;
            int terrain = data.TerrainCategory + FirstTerrain();
            if (data.TerrainCategory < 0 || terrain >= terrains.Length) return -6;
            if (data.WindCategory == WIND_AREA_V) return -10;
            if (data.TerrainDistance > MAX_HEIGHT) return -11;

            double qp = PeakVelocityPressure(basicWindSpeeds[data.WindCategory], terrain, data.TerrainDistance);
            foreach (var polygon in data.Geometry.Polygons)
            {
                polygon.WindLoad = qp * CPE_PRESSURE;
                polygon.WindLoadPush = qp * CPE_SUCTION;
                if (polygon.SandwichDefinitionId == 0) continue;

                var sandwich = data.SandwichDefinitions?.FirstOrDefault(x => x.Id == polygon.SandwichDefinitionId);
                if (sandwich == null) return -8;
                if (sandwich.Nrk <= 0) return -7;
                polygon.AnchorDensity = AnchorDensity(polygon.WindLoadPush, sandwich);
            }

            string output = WriteToXml.SerializeToString(data);
            if (output.Length > xmlOutputLength) return -33;

            if (reportEnabled)
            {
                string name = Path.Combine(reportsDir, $"report_{DateTime.Now:yyyyMMdd_HHmmss_fff}.txt");
                byte[] nameBytes = Encoding.UTF8.GetBytes(name);
                if (nameBytes.Length >= reportFileNameLength) return -34;

                Directory.CreateDirectory(reportsDir);
                File.WriteAllText(name, Report(data, qp));
                Array.Copy(nameBytes, reportFileName, nameBytes.Length);
                Marshal.FreeHGlobal(reportNamePtr);
                reportNamePtr = Marshal.StringToHGlobalAnsi(name);
            }
            xmlOutput.Clear().Append(output);
            return 0;
        }

        private static int FirstTerrain()
        {
            return region == "CZ" ? 1 : 0;
        }

        /// <summary>
        /// q_p(z) = (1 + 7 I_v(z)) · ½ ρ v_m(z)² in kN/m², with v_m = c_r(z) v_b,
        /// c_r = 0.19 (z0 / 0.05)^0.07 ln(z / z0), I_v = 1 / ln(z / z0) and z at least zmin.
        /// </summary>
        private static double PeakVelocityPressure(double basicWindSpeed, int terrain, double height)
        {
            double z0 = roughnessLengths[terrain];
            double z = Math.Max(height, minimumHeights[terrain]);
            double lnz = Math.Log(z / z0);
            double meanSpeed = 0.19 * Math.Pow(z0 / 0.05, 0.07) * lnz * basicWindSpeed;
            return (1 + 7 / lnz) * 0.5 * AIR_DENSITY * meanSpeed * meanSpeed / 1000;
        }

        /// <summary>
        /// Anchors per m² that carry the factored suction, each anchor taking the least of Nrk / γM
        /// and the panel and joint resistances given (kN).
        /// </summary>
        private static int AnchorDensity(double suction, SandwichDefinition sandwich)
        {
            double resistance = sandwich.Nrk / GAMMA_M;
            if (sandwich.Rpanel > 0) resistance = Math.Min(resistance, sandwich.Rpanel);
            if (sandwich.Rjoint > 0) resistance = Math.Min(resistance, sandwich.Rjoint);
            return (int)Math.Ceiling(GAMMA_Q * suction / resistance);
        }

        private static string Report(AnchorData data, double qp)
        {
            var report = new StringBuilder();
            report.AppendLine($"Standard: {standard}, region: {region}, language: {language}");
            report.AppendLine($"Wind area: {windAreas[data.WindCategory]}, terrain category: {terrains[data.TerrainCategory + FirstTerrain()]}, height: {data.TerrainDistance} m");
            report.AppendLine($"Peak velocity pressure: {qp:0.000} kN/m2");
            int i = 0;
            foreach (var polygon in data.Geometry.Polygons)
            {
                report.AppendLine($"Polygon {++i}: sandwich {polygon.SandwichDefinitionId}, load {polygon.WindLoad:0.000} / -{polygon.WindLoadPush:0.000} kN/m2, anchors {polygon.AnchorDensity} pcs/m2");
            }
            return report.ToString();
        }
    }
}
