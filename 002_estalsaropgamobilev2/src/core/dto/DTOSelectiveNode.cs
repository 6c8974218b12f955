using System;
using System.Runtime.Serialization;
using es.talsaro.utils.dataaccess;

namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Clase que representará un nodo en el árbol de resolución
    /// Corresponde al elemento selectiveNodes del json
    /// </summary>
    [DataContract]
    [DBTable(Name = "selective_nodes")]
    public class DTOSelectiveNode : ISynchronizableRow
    {
        #region Properties
        /// <summary>
        /// UID del proveedor al que está asociado los nodos del arbol
        /// Apodo en bbdd
        /// Permitimos ser nulo porque puede ser asignado con posterioridad.
        /// Es parte de la clave primaria
        /// </summary>
        [DBField(FieldName = "uid_provider", Type = ParamType.String, IsPrimaryKey = true)]
        [DBForeignKey(Name = "selective_node_uid_provider_to_providers")]
        public string UIDProvider { get; set; }


        /// <summary>
        /// The JSON key "idSelectiveNode" fills IDCatalog, while the JSON key "id" fills ID below.
        /// </summary>
        [DBField(FieldName = "id_catalog", Type = ParamType.Int32, IsPrimaryKey = true)]
        [DataMember(Name = "idSelectiveNode")]
        public int IDCatalog { get; set; }

        /// <summary>
        /// The key is uid_provider + id_catalog + id_line, so a line id only needs to be unique
        /// within its catalog and provider.
        /// </summary>
        [DBField(FieldName = "id_line", Type = ParamType.Int32, IsPrimaryKey = true)]
        [DataMember(Name = "id")]
        public int ID { get; set; }

        /// <summary>
        /// Text is not part of the key; a row with the same key overwrites it.
        /// </summary>
        [DBField(FieldName = "text", Type = ParamType.String)]
        [DataMember(Name = "text")]
        public string Text { get; set; }
        /// <summary>
        /// Propiedad usada internamente por la clase de acceso a bbdd SQLite. 
        /// Estado del registro de sincronización.
        /// Estados posibles que no sean null, Update/Insert/Delete. 
        /// </summary>
        public string UpdateState { get; set; }
        #endregion
    }
}
