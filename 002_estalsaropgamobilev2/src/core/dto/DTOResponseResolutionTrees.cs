using es.talsaro.utils.dataaccess;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Clase que se utilizará para obtener los elementos de la respuesta resolution tree: catálogo de resoluciones para arboles de resolución
    /// </summary>
    [DataContract]
    public class DTOResponseResolutionTrees
    {
        #region Properties
        /// <summary>
        /// Each list maps one JSON array by name; a missing key leaves the list null, not empty.
        /// </summary>
        [DataMember(Name = "resolutionCatalog")]
        public List<DTOResolutionCatalog> Catalogs { get; set; }
        [DataMember(Name = "resolutionNodes")]
        public List<DTOResolutionNode> Nodes { get; set; }
        [DataMember(Name = "selectiveNodeCatalog")]
        public List<DTOSelectiveNodeCatalog> SelectiveNodeCatalog { get; set; }

        /// <summary>
        /// The C# name is singular, but it holds the whole "selectiveNodes" array.
        /// </summary>
        [DataMember(Name = "selectiveNodes")]
        public List<DTOSelectiveNode> SelectiveNode { get; set; }
        #endregion
    }
}
