using es.talsaro.pgamobile.v2.interfaces;
using es.talsaro.utils.dataaccess;
using System;
using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Clase que representa a un taller (ajustador del vehículo) 
    /// </summary>
    [DataContract]
    [DBTable(Name = "thirds")]
    public class DTOResponseThird : ISynchronizableRow
    {
        #region Constants
        /// <summary>
        /// The filter name is built from the tag, so renaming TAG also changes the filter key used
        /// for lookups.
        /// </summary>
        internal const string TAG = "DTOResponseThird";
        internal const string FilterRefAppointment = TAG + "RefAppointment";
        #endregion

        #region Properties
        #region NO SERIALIZATION
        /// <summary>
        /// Referencia al appointment en el que está siendo usado
        /// </summary>
        [DBForeignKey(Name = "thirds_ref_appointment_to_appoinments")]
        [DBFilter(Name = FilterRefAppointment)]
        [DBField(FieldName = "ref_appointment", Type = ParamType.Int32, IsPrimaryKey = true)]
        public int RefAppointment { get; set; }
        #endregion

        // Identificador de bbdd remota
        [DBField(FieldName = "idremote", Type = ParamType.Int32, IsPrimaryKey = true)]
        [DataMember(Name = "id")]
        public int IDRemote { get; set; }

        // Nombre del taller
        [DBField(FieldName = "name", Type = ParamType.String)]
        [DataMember(Name = "name")]
        public string Name { get; set; }

        // Dirección del taller
        [DBField(FieldName = "address", Type = ParamType.String)]
        [DataMember(Name = "address")]
        public string Address { get; set; }
            
        // Población del taller
        [DBField(FieldName = "population", Type = ParamType.String)]
        [DataMember(Name = "population")]
        public string Population { get; set; }

        // Província
        [DBField(FieldName = "province", Type = ParamType.String)]
        [DataMember(Name = "province")]
        public string Province { get; set; }

        // Código postal
        [DBField(FieldName = "postalcode", Type = ParamType.String)]
        [DataMember(Name = "postalcode")]
        public string PostalCode { get; set; }

        // Teléfono que BELLATIX usa de contacto con el taller
        [DBField(FieldName = "phone1", Type = ParamType.String)]
        [DataMember(Name = "phone1")]
        public string Phone1 { get; set; }

        // Teléfono alternativo 1
        [DBField(FieldName = "phone2", Type = ParamType.String)]
        [DataMember(Name = "phone2")]
        public string Phone2 { get; set; }

        // Teléfono alternativo 2
        [DBField(FieldName = "phone3", Type = ParamType.String)]
        [DataMember(Name = "phone3")]
        public string Phone3 { get; set; }

        // Fax
        [DBField(FieldName = "fax", Type = ParamType.String)]
        [DataMember(Name = "fax")]
        public string Fax { get; set; }

        // DNI
        [DBField(FieldName = "dni", Type = ParamType.String)]
        [DataMember(Name = "dni")]
        public string DNI { get; set; }
        #endregion


        /// <summary>
        /// Propiedad usada internamente por la clase de acceso a bbdd SQLite. 
        /// Estado del registro de sincronización.
        /// Estados posibles que no sean null, Update/Insert/Delete. 
        /// </summary>
        public string UpdateState { get; set; }
    }
}
