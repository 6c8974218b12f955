using System;
using es.talsaro.utils.dataaccess;

namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Clase auxiliar para modelar que desde un provider no se puede llegar una resolucion especifica
    /// </summary>
    [DBTable(Name = "special_resolution")]
    class DTOSpecialResolution
    {
        #region Properties
        /// <summary>
        /// UID del proveedor al que está asociado los nodos del arbol
        /// Apodo en bbdd
        /// Permitimos ser nulo porque puede ser asignado con posterioridad.
        /// Es parte de la clave primaria
        /// </summary>
        [DBField(FieldName = "uid_provider", Type = ParamType.String, IsPrimaryKey = true)]
        public string UIDProvider { get; set; }

        /// <summary>
        /// Provider, remote id and type form the key, so one id can carry several special
        /// resolution types.
        /// </summary>
        [DBField(FieldName = "id_remote", Type = ParamType.Int32, IsPrimaryKey = true)]
        public int IDRemote { get; set; }

        /// <summary>
        /// The enum is stored as Int32; reordering its values would change the meaning of rows
        /// already stored.
        /// </summary>
        [DBField(FieldName = "type", Type = ParamType.Int32, IsPrimaryKey = true)]
        public ESpecialResolutionType SpecialResolutionType { get; set; }
        #endregion
    }
}
