/*
 * Data contract carrying two master-detail entries from a JSON response, each as an integer id
 * beside a DTOMasterDetail object: one under the tmp-prefixed keys and one under the plain keys.
 */
using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Para almacenar los políticas de un profesional o compañía
    /// </summary>
    [DataContract]
    class DTOResponseMasterDetail
    {
        #region Properties
        [DataMember(Name = "tmpidmasterdetail")]
        public int TMPIDMasterDetail { get; set; }

        [DataMember(Name = "tmpmasterdetail")]
        public DTOMasterDetail TMPMasterDetail { get; set; }

        /// <summary>
        /// Neither key is marked required, so a missing id stays 0 and a missing object stays null.
        /// </summary>
        [DataMember(Name = "idmasterdetail")]
        public int IDMasterDetail { get; set; }

        [DataMember(Name = "masterdetail")]
        public DTOMasterDetail MasterDetail { get; set; }
        #endregion
    }
}
