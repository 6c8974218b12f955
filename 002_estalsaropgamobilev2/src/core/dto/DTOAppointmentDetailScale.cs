using System.Collections.Generic;
using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    [DataContract]
    /// <summary>
    /// Dto interno usado para una linea de materiales o jornal que se asigna al parte
    /// </summary>
    public class DTOAppointmentDetailScale
    {
        /// <summary>
        /// These members are internal but still serialized, because DataMember marks them and the
        /// data contract serializer reads non-public members.
        /// </summary>
        [DataMember(Name = "scales")]
        internal List<DTOMasterDetailLine> ListDTOScales { get; set; }
        /// <summary>
        /// Says which kind of line every entry in the scales list is.
        /// </summary>
        [DataMember(Name = "line_type")]
        internal ETypeActionScale LineType { get; set; }
    }
}
