/*
 * Data contract for a named config section whose options are serialized as an array under values.
 */
using System.Runtime.Serialization;

namespace es.talsaro.utils.app.config
{
    [DataContract]
    public class ConfigFileSection
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "values")]
        public ConfigFileOption[] Values { get; set; }
    }
}
