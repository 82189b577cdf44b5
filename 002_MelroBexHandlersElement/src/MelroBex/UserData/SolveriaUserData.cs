using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace MelroBex.UserData
{
    // An element's user data text: one JSON object, its top-level keys the element's properties;
    // element synchronisation lives under "elementSynchronization".
    public class SolveriaUserData : IDisposable
    {
        const string ElementSynchronizationKey = "elementSynchronization";

        JObject data;

        public void Set(string userDataText) { data = Parse(userDataText); }

        public bool IsDefault() { return data == null || !data.HasValues; }

        public bool HasElementSynchronization() { return data?[ElementSynchronizationKey] is JObject; }

        public ElementSynchronisationInfo GetElementSynchronization(string targetId)
        {
            ElementSynchronisationInfo info = ((JObject)data[ElementSynchronizationKey]).ToObject<ElementSynchronisationInfo>();
            info.TargetElement = targetId;
            return info;
        }

        public void Dispose() { data = null; }

        // null for no user data or text that is not a JSON object
        internal static JObject Parse(string userDataText)
        {
            if (string.IsNullOrWhiteSpace(userDataText))
                return null;
            try
            {
                return JObject.Parse(userDataText);
            }
            catch (JsonReaderException)
            {
                return null;
            }
        }
    }
}
