using es.talsaro.utils.dataaccess;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Datos de sesión ligero que extiende el identificador de la sesión a traves de el listado de la misma.
    /// </summary>
    [DataContract]
    public class DTOSessionLite : DTOSession
    {
        #region Properties

        /// <summary>
        /// Lista de Providers
        /// </summary>
        [DataMember(Name = "providers", IsRequired = false)]
        public List<string> Providers { get; set; }
        /// <summary>
        /// Marcamos si esta session está en este dispositivo
        /// </summary>
        public bool IsThisDevice { get; set; }
        /// <summary>
        /// A null list gives an empty string, never null.
        /// </summary>
        public string NameProviders
        {
            get
            {
                return (Providers != null) ? es.talsaro.utils.dataaccess.Utils.buildInString(Providers.ToArray(), false) : "";
            }
        }
        #endregion

        /// <summary>
        /// IdDevice is outside the region but is still serialized. IsThisDevice is not serialized
        /// and is set locally.
        /// </summary>
        [DataMember(Name = "IdDevice", IsRequired = false)]
        public string IdDevice { get; set; }

        /// <summary>
        /// Lists show the description followed by the last-check date.
        /// </summary>
        public override string ToString() => DescriptionWithDate;
    }
}
