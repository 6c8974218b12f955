using es.talsaro.pgamobile.v2.dataaccess;
using System.Runtime.Serialization;
using Xamarin.Forms;
using es.talsaro.utils.dataaccess;
using es.talsaro.utils;

namespace es.talsaro.pgamobile.v2.core.dto
{
    [DataContract]
    /// <summary>
    /// Solo se usa para descargar los documentos asociados a un parte.
    /// </summary>
    public class DTODocument
    {
        public DTODocument() { }

        public DTODocument(string base64) { Base64 = base64; }

        [DataMember(Name = "id")]
        public int ID { get; set; }
        /// <summary>
        /// File content as a Base64 string.
        /// </summary>
        [DataMember(Name = "base64")]
        public string Base64 { get; set; }

        /// <summary>
        /// Not a DataMember, so it is never serialized and only travels with the object in memory.
        /// </summary>
        internal WebServiceWebAPI WS { get; set; }
    }
}
