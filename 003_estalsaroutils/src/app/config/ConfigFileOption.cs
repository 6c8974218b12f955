/*
 * Data contract for one named option in a config section, with a single value, a list of values,
 * or both.
 */
using System.Runtime.Serialization;

namespace es.talsaro.utils.app.config
{
    [DataContract]
    public class ConfigFileOption
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "value")]
        public string Value { get; set; }

        [DataMember(Name = "values")]
        public string[] Values { get; set; }
    }
}
