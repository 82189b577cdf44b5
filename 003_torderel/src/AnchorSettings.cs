using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace torderel
{
    /// <summary>
    /// The add-in's settings, read once from torderel.settings.json beside the assembly. Paths in
    /// the file are relative to that folder; Strings holds the texts of the language Lang.
    /// </summary>
    public class AnchorSettings
    {
        private const string FILE_NAME = "torderel.settings.json";
        private const string DEFAULT_LANG = "en";

        private static AnchorSettings instance;
        public static AnchorSettings Instance
        {
            get
            {
                if (instance == null) instance = Load();
                return instance;
            }
        }

        public string Lang { get; set; }

        public string Region { get; set; }

        public string ReportsDir { get; set; }

        public string ImageDir { get; set; }

        public string AnchorTemplateFamily { get; set; }

        public string WindloadTemplateFamily { get; set; }

        public string ScheduleTemplate { get; set; }

        [JsonProperty("Strings")]
        public Dictionary<string, Dictionary<string, string>> StringsByLang { get; set; }

        [JsonIgnore]
        public Dictionary<string, string> Strings { get; private set; }

        private static AnchorSettings Load()
        {
            // CodeBase is the add-in folder also when the assembly is run from a shadow copy.
            string dir = Path.GetDirectoryName(new Uri(typeof(AnchorSettings).Assembly.CodeBase).LocalPath);
            var settings = JsonConvert.DeserializeObject<AnchorSettings>(File.ReadAllText(Path.Combine(dir, FILE_NAME)));

            settings.ReportsDir = Path.Combine(dir, settings.ReportsDir);
            settings.ImageDir = Path.Combine(dir, settings.ImageDir);
            settings.AnchorTemplateFamily = Path.Combine(dir, settings.AnchorTemplateFamily);
            settings.WindloadTemplateFamily = Path.Combine(dir, settings.WindloadTemplateFamily);
            settings.ScheduleTemplate = Path.Combine(dir, settings.ScheduleTemplate);

            // A language without its own texts uses the English ones.
            Dictionary<string, string> strings;
            if (!settings.StringsByLang.TryGetValue(settings.Lang, out strings))
                strings = settings.StringsByLang[DEFAULT_LANG];
            settings.Strings = strings;
            return settings;
        }
    }
}
