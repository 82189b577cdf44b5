/*
 * Structure kinds with explicit values 0 to 2, so Basic is the default. Each member carries a
 * JsonProperty name equal to its own name.
 */
using Newtonsoft.Json;

namespace MelroBex.Handlers.Element.Definitions
{
    public enum TStructureType
    {
        [JsonProperty("Basic")] Basic = 0,      // TAttributeStructure
        [JsonProperty("Composite")] Composite = 1,  // TAttributeComposite
        [JsonProperty("Profile")] Profile = 2    // TAttributeProfile
    }
}
