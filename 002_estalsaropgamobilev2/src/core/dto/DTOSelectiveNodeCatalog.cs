using System;
using System.Runtime.Serialization;
using es.talsaro.utils.dataaccess;

namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Clase que gestiona el arbol de resolución que deben completar los operarios mediante un CheckMark en el número de parte del mecánico.
    /// </summary>
    [DataContract]
    [DBTable(Name = "selective_node_catalog")]
    public class DTOSelectiveNodeCatalog : ISynchronizableRow
    {
        #region Properties
        /// <summary>
        /// UID del proveedor al que está asociado los nodos del arbol
        /// Apodo en bbdd
        /// Permitimos ser nulo porque puede ser asignado con posterioridad.
        /// Es parte de la clave primaria
        /// </summary>
        [DBField(FieldName = "uid_provider", Type = ParamType.String, IsPrimaryKey = true)]
        [DBForeignKey(Name = "selective_node_catalog_uid_provider_to_providers")]
        public string UIDProvider { get; set; }


        /// <summary>
        /// The key is uid_provider + id. UIDProvider is not in JSON, so it must be assigned before
        /// the row is stored.
        /// </summary>
        [DBField(FieldName = "id", Type = ParamType.Int32, IsPrimaryKey = true)]
        [DataMember(Name = "id")]
        public int ID { get; set; }

        [DBField(FieldName = "description", Type = ParamType.String)]
        [DataMember(Name = "description")]
        public string Description { get; set; }

        /// <summary>
        /// Version is stored as a plain field, not as part of the key, so a newer version replaces
        /// the row instead of adding a new one.
        /// </summary>
        [DBField(FieldName = "version", Type = ParamType.Int32)]
        [DataMember(Name = "version")]
        public int Version { get; set; }

        /// <summary>
        /// Propiedad usada internamente por la clase de acceso a bbdd SQLite. 
        /// Estado del registro de sincronización.
        /// Estados posibles que no sean null, Update/Insert/Delete. 
        /// </summary>
        public string UpdateState { get; set; }
        #endregion
    }
}
