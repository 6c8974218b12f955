using es.talsaro.utils.dataaccess;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Session que extiende los datos de dtosession incluyendo la lista de proveedores 
    /// </summary>
    [DataContract]
    public class DTOSessionExtended : DTOSession
    {
        #region Properties

        /// <summary>
        /// Listado de proveedores
        /// </summary>
        [DataMember(Name = "providers", IsRequired = false)]
        public List<DTOProvider> Providers { get; set; }
        #endregion
    }
}
