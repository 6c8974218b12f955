using System.Collections.Generic;
using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Clase usada para serializar el json con el resultado obtenido al realizar la llamada al servicio query
    /// </summary>
    [DataContract]
    class DTOResponseGetQuery<T>
    {
        #region Properties
        //[Obsoleto] Listado de gruas
        [DataMember(Name = "scales_company", IsRequired = false)]
        public List<T> ScalesCompany { get; set; }
        //[Obsoleto] Listado de taller
        [DataMember(Name = "scales_repairer", IsRequired = false)]
        public List<T> ScalesRepairer { get; set; }
        // Listado de grúas para el empleado en concreto menos la grúa interna
        [DataMember(Name = "scales_employ", IsRequired = false)]
        public List<T> ScalesEmploy { get; set; }
        //[Obsoleto] Listado de gestores
        [DataMember(Name = "scales_administrator", IsRequired = false)]
        public List<T> ScalesAdministrator { get; set; }
        /// <summary>
        /// Documentos
        /// </summary>
        [DataMember(Name = "documents")]
        public List<T> Documents { get; set; }
        /// <summary>
        /// Listados de Workorders asociado al empleado logueado
        /// </summary>
        [DataMember(Name = "workorderbyemploy", IsRequired = false)]
        public List<T> WorkorderByEmploy { get; set; }
        /// <summary>
        /// Listado de Workorders asociado al gestor 
        /// </summary>
        [DataMember(Name = "workorderbyagent", IsRequired = false)]
        public List<T> WorkorderByAgent { get; set; }
        /// <summary>
        /// Listado de vehiculos
        /// </summary>
        [DataMember(Name = "vehicles", IsRequired = false)]
        public List<T> Vehicles { get; set; }
        /// <summary>
        /// Listado de empleados
        /// </summary>
        [DataMember(Name = "employees", IsRequired = false)]
        public List<T> Employees { get; set; }
        /// <summary>
        /// Listados de materiales
        /// </summary>
        [DataMember(Name = "materials", IsRequired = false)]
        public List<T> Materials { get; set; }
        /// <summary>
        /// Listado de empresas
        /// </summary>
        [DataMember(Name = "firms", IsRequired = false)]
        public List<T> Firms { get; set; }
        /// <summary>
        /// Listado de ajustadores
        /// </summary>
        [DataMember(Name = "thirds", IsRequired = false)]
        public List<T> Thirds { get; set; }
        /// <summary>
        /// Resolution tree
        /// </summary>
        [DataMember(Name = "resolution_tree", IsRequired = false)]
        public T ResolutionTree { get; set; }
        /// <summary>
        /// Documentación a enviar
        /// </summary>
        [DataMember(Name = "documents_sending_in_workorder", IsRequired = false)]
        public T DocumentsSending { get; set; }
        #endregion

        #region For internal communication
        /// <summary>
        /// para indicar que más páginas están disponibles por lo que el sync debería continuar con la descarga
        /// </summary>
        [DataMember(Name = "pages")]
        public int Pages { get; set; }
        #endregion

    }
}
