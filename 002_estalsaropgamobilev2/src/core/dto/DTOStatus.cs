using System;
using es.talsaro.utils.dataaccess;

namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Clase que se encarga de almacenar los límites de workorders que pueden existir.
    /// Se obtinene en el proceso de descarga de datos y es usada posteriormente en la gestión de la satuaración
    /// </summary>
    [DBTable(Name = "update_status")]
    class DTOStatus
    {
        #region Constants
        /// <summary>
        /// Unlike other DTOs, these filter names do not use TAG as a prefix.
        /// </summary>
        internal const string TAG = "DTOStatus";
        internal const string FilterUIDProvider = "UIDProvider";
        internal const string FilterIDRegistry = "IDRegistry";
        internal const string FilterStatusType = "StatusType";
        #endregion
        #region Properties

        /// <summary>
        /// UIDProvider
        /// </summary>
        [DBField(FieldName = "uid_provider", AllowNull = false, Type = ParamType.String, IsPrimaryKey = true)]
        [DBFilter(Name = DTOStatus.FilterUIDProvider)]
        public string UIDProvider { get; set; }

        /// <summary>
        /// IDRegistry es el id del registro actualmente en la tabla servidor
        /// es decir, por ejemplo, maximo de id de TMPAppointment por provider, maximo de id de TMPSinister por provider, etc
        /// </summary>
        [DBField(FieldName = "idregistry", AllowNull = false, Type = ParamType.Int32, IsPrimaryKey = true)]
        [DBFilter(Name = DTOStatus.FilterIDRegistry)]
        public int IdRegistry { get; set; }
        /// <summary>
        /// Identificador leido devuelto por el soporte - puede ser el maximo de ServerDateTime de un TMPAppointment
        /// </summary>
        [DBField(FieldName = "identifier", Type = ParamType.String)]
        public string Identifier { get; set; }
        /// <summary>
        /// Si es un workorder actual o es una workorder que no está asignada aun
        /// </summary>
        [DBField(FieldName = "status_type", AllowNull = false, Type = ParamType.Int32, IsPrimaryKey = true)]
        [DBFilter(Name = DTOStatus.FilterStatusType)]
        public EPGAStatusType StatusType { get; set; }

        #endregion
    }
}
