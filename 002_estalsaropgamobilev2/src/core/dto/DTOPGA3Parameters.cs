/*
 * Describes the active parameters payload: a required array of named parameters, each paired with
 * a RefEmp value.
 */
using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    [DataContract]
    public class DTOPGA3Parameter
    {
        [DataMember(Name = "parameter", IsRequired = true)]
        public string Parameter
        {
            get;
            set;
        }

        /// <summary>
        /// The -1 initializer only applies to instances built in code; DataContract deserialization
        /// does not run initializers, and the member is required anyway.
        /// </summary>
        [DataMember(Name = "ref_emp", IsRequired = true)]
        public int RefEmp
        {
            get;
            set;
        } = -1;
    }

    [DataContract]
    public class DTOPGA3ArrayParameters
    {
        [DataMember(Name = "activeparameters", IsRequired = true)]
        public DTOPGA3Parameter[] Active;
    }
}
