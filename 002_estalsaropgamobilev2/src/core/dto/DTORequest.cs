/*
 * Defines the request envelope and the parameter payloads sent to the remote API. DTORequest<T>
 * carries the common fields aktype, debug, token, action and provider, and its parameters member
 * holds one of the payload classes below. The master-detail classes send a temporary master-detail
 * ID for lock, modify and save, and a plain ID plus a type for load.
 */
using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    [DataContract]
    public class DTORequest<T>
    {
        /// <summary>
        /// Plain DataMember without Name, so each JSON key equals the property name exactly, in
        /// lower case.
        /// </summary>
        [DataMember]
        public string aktype
        {
            get;
            set;
        }

        [DataMember]
        public bool debug
        {
            get;
            set;
        }

        [DataMember]
        public string token
        {
            get;
            set;
        }

        [DataMember]
        public string action
        {
            get;
            set;
        }

        [DataMember]
        public string provider
        {
            get;
            set;
        }

        /// <summary>
        /// Serialized as the declared type T, so the payload class decides the JSON shape of
        /// parameters.
        /// </summary>
        [DataMember]
        public T parameters
        {
            get;
            set;
        }
    }

    [DataContract]
    public class DTORequestGetMessages
    {
        [DataMember(Name = "idappointment")]
        public int IdRemote
        {
            get;
            set;
        } 

    }

    [DataContract]
    public class DTORequestLocation
    {
        /// <summary>
        /// Coordinates travel as strings, so whoever fills them sets the number format and decimal
        /// separator.
        /// </summary>
        [DataMember(Name = "latitude")]
        public string Latitude
        {
            get;
            set;
        }

        /// <summary>
        /// The JSON key is longitud, not longitude; renaming it changes the wire format.
        /// </summary>
        [DataMember(Name = "longitud")]
        public string Longitude
        {
            get;
            set;
        }

        [DataMember(Name = "altitude")]
        public string Altitude
        {
            get;
            set;
        }
    }

    [DataContract]
    class DTORequestLockMasterDetail
    {
        /// <summary>
        /// The key here is idtmpmasterdetail, while the modify and save payloads use
        /// tmpidmasterdetail.
        /// </summary>
        [DataMember(Name = "idtmpmasterdetail")]
        public int IDTMPMasterDetail
        {
            get;
            set;
        }
    }

    [DataContract]
    class DTORequestModifyMasterDetail
    {
        [DataMember(Name = "tmpidmasterdetail")]
        public int TMPIDMasterDetail
        {
            get;
            set;
        }

        /// <summary>
        /// Each entry is a named value; the concrete DTORequestValue&lt;T&gt; subclass decides what
        /// is written under value.
        /// </summary>
        [DataMember(Name = "values")]
        public System.Collections.Generic.List<DTORequestValue> Values
        {
            get;
            set;
        }
    }

    [DataContract]
    class DTORequestSaveMasterDetail
    {
        [DataMember(Name = "tmpidmasterdetail")]
        public int TMPIDMasterDetail
        {
            get;
            set;
        }
    }

    [DataContract]
    class DTORequestValue
    {
        [DataMember(Name = "name")]
        public string Name
        {
            get;
            set;
        }
    }

    /// <summary>
    /// The KnownType list names a string value and a list of lists of values, so a value can nest
    /// rows of further named values.
    /// </summary>
    [DataContract]
    [KnownType(typeof(DTORequestValue<string>))]
    [KnownType(typeof(DTORequestValue<System.Collections.Generic.List<System.Collections.Generic.List<DTORequestValue>>>))]
    class DTORequestValue<T> : DTORequestValue
    {
        [DataMember(Name = "value")]
        public T Value
        {
            get;
            set;
        }
    }

    [DataContract]
    class DTORequestAddDocument
    {
        /// <summary>
        /// The whole document travels inline as Base64, which grows it by a third: 3 bytes become 4
        /// characters, so 30 KB becomes 40 KB.
        /// </summary>
        [DataMember(Name = "base64")]
        public string Base64 { get; set; }

        [DataMember(Name = "description")]
        public string Description { get; set; }

        /// <summary>
        /// idclaim and idmasterdetail are two separate remote IDs.
        /// </summary>
        [DataMember(Name = "idclaim")]
        public int IdRemoteClaim { get; set; }

        [DataMember(Name = "idmasterdetail")]
        public int IdRemote { get; set; }

        [DataMember(Name = "filename")]
        public string Filename { get; set; }

        [DataMember(Name = "reduce")]
        public bool Reduce { get; set; }

        /// <summary>
        /// Both enums are written with their numeric values by the DataContract JSON serializer.
        /// </summary>
        [DataMember(Name = "category")]
        public ECategoryImageType Category { get; set; }

        [DataMember(Name = "type")]
        public ERemoteDocumentType Type { get; set; }
    }

    [DataContract]
    class DTORequestLoadMasterDetail
    {
        /// <summary>
        /// Uses idmasterdetail, unlike the tmp-prefixed keys of the lock, modify and save payloads.
        /// </summary>
        [DataMember(Name = "idmasterdetail")]
        public int ID { get; set; }

        [DataMember(Name = "type")]
        public int Type { get; set; }
    }
}
