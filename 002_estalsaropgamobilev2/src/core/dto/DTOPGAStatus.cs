/*
 * Defines the payloads of a status exchange: a request naming a document type and a registry ID,
 * and a response whose status object carries one identifier string.
 */
using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    [DataContract]
    public class DTOPGAStatus
    {
        [DataMember(Name = "status")]
        public DTOPGAStatusPackage Status
        {
            get;
            set;
        }

    }

    [DataContract]
    public class DTOPGAStatusPackage
    {
        [DataMember(Name = "identifier")]
        public string Identifier
        {
            get;
            set;
        }
    }

    [DataContract]
    public class DTOPGAStatusRequest
    {
        [DataMember(Name = "doctype")]
        public int DocType
        {
            get;
            set;
        }

        /// <summary>
        /// Serialized under the key idregistry.
        /// </summary>
        [DataMember(Name = "idregistry")]
        public int IdRegistry
        {
            get;
            set;
        }
    }
}
