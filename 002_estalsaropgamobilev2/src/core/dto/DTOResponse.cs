/*
 * Defines the response envelope and the payloads returned by the remote API. DTOResponse holds the
 * envelope fields, including an error object, and DTOResponse<T> adds a typed response member. A
 * caller deserializes into DTOResponse<T> with the expected payload type and can still read error
 * when no payload came back.
 */
using System;
using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    [DataContract]
    public class DTOResponse
    {
        [DataMember]
        public string type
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
        public string provider
        {
            get;
            set;
        }

        /// <summary>
        /// Check error before response: a response member missing from the JSON stays at its
        /// default.
        /// </summary>
        [DataMember]
        public DTOError error
        {
            get;
            set;
        }

    }

    [DataContract]
    public class DTOResponse<T>: DTOResponse
    {
        [DataMember]
        public T response
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Wraps the status object that holds the API version and its release date.
    /// </summary>
    [DataContract]
    class DTOResponseAPIStatus
    {
        [DataMember(Name = "status")]
        public DTOAPIStatus Status
        {
            get;
            set;
        }
    }

    [DataContract]
    class DTOAPIStatus
    {
        [DataMember(Name = "version")]
        public int Version
        {
            get;
            set;
        }

        /// <summary>
        /// Kept as the raw string; no date parsing happens here.
        /// </summary>
        [DataMember(Name = "release_date")]
        public string ReleaseDate
        {
            get;
            set;
        }
    }

    [DataContract]
    public class DTOResponseDocumentsNotes
    {
        [DataMember(Name = "idDocument")]
        public int IDDocument
        {
            get;
            set;
        }

        [DataMember(Name = "notes")]
        public string Notes
        {
            get;
            set;
        }
    }

    [DataContract]
    public class DTOResponseDocumentsSending
    {
        /// <summary>
        /// Notes pair a document ID with text, while documents arrive as full DTODocument objects.
        /// </summary>
        [DataMember(Name = "notes")]
        public System.Collections.Generic.List<DTOResponseDocumentsNotes> Notes
        {
            get;
            set;
        }

        [DataMember(Name = "documents")]
        public System.Collections.Generic.List<DTODocument> Documents
        {
            get;
            set;
        }
    }
}
