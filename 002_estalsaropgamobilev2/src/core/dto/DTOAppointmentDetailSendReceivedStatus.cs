using System;
using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    [DataContract]
    /// <summary>
    /// Dto interno que sirve para añadir una las lineas de marcas temporales.
    /// </summary>
    internal class DTOAppointmentDetailSendReceivedStatus
    {
        /// <summary>
        /// One timestamp per line, carried under "temporary_mark".
        /// </summary>
        [DataMember(Name = "temporary_mark")]
        public DateTime TemporaryMark { get; set; }
    }
}
