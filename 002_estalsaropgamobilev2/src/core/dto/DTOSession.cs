/*
 * Session data read from JSON, in which identifier, lastCheck and description are required and ttl
 * is optional. FormatLastCheck renders LastCheck with the Parameters.SessionDateText pattern, and
 * DescriptionWithDate and LastCheckDate both build their text on it.
 */
using es.talsaro.utils.dataaccess;
using System;
using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Datos mínimos de la sesión.
    /// Clave primaria identifier
    /// </summary>
    [DataContract]
    public class DTOSession
    {
        #region Properties
        [DataMember(Name = "identifier", IsRequired = true)]
        public string Identifier { get; set; }

        [DataMember(Name = "ttl", IsRequired = false)]
        public int TTL { get; set; }

        [DataMember(Name = "lastCheck", IsRequired = true)]
        public DateTime LastCheck { get; set; }

        /// <summary>
        /// Has no DataMember, like the two properties below, so it is recomputed on every read and
        /// is not serialized.
        /// </summary>
        public string FormatLastCheck
        {
            get { return (LastCheck.ToString(Parameters.SessionDateText)); }
        }

        [DataMember(Name = "description", IsRequired = true)]
        public string Description { get; set; }

        public string DescriptionWithDate
        {
            get
            {
                return Description + " - " + FormatLastCheck;
            }
        }

        /// <summary>
        /// Prefixes a fixed Spanish label for display.
        /// </summary>
        public string LastCheckDate
        {
            get
            {
                return "Última comprobación: " + FormatLastCheck;
            }
        }
        #endregion
    }
}
