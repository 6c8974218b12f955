using System.Collections.Generic;
using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Clase de la respuesta del webservice de parámetros
    /// </summary>
    [DataContract]
    class DTOResponseParametersEmploy
    {
        #region Properties

        /// <summary>
        /// Id en bbdd remota de la grúa interna
        /// </summary>
        [DataMember(Name = "internal_scale")]
        public int InternalScale { get; set; }

        /// <summary>
        /// Permitir añadir líneas texto hora y material
        /// </summary>
        [DataMember(Name = "allow_add_lines_type_mo")]
        public bool AllowAddLinesTypeMO { get; set; }

        /// <summary>
        /// Permitir añadir líneas texto material y material
        /// </summary>
        [DataMember(Name = "allow_add_lines_type_mat")]
        public bool AllowAddLinesTypeMAT { get; set; }

        /// <summary>
        /// Habilitar si el camión puede tomar dos asistencias
        /// </summary>
        [DataMember(Name = "enable_addemploy_extend")]
        public bool EnableAddemployExtend { get; set; }

        /// <summary>
        /// Si solo puedo recepcionar grúa interna
        /// </summary>
        [DataMember(Name = "receive_only_internal_scale")]
        public bool ReceiveOnlyInternalScale { get; set; }

        /// <summary>
        /// si debo realizar o no el checkin en el vehículo si o si
        /// </summary>
        [DataMember(Name = "force_checkin")]
        public bool ForceCheckin { get; set; }

        /// <summary>
        /// Si debemos enviar o no el nombre de la compañía en los correos
        /// </summary>
        [DataMember(Name = "dranonix_no_enviar_compania", IsRequired = false)]
        public bool DranonixDoNotSendCompany { get; set; } = false;

        /// <summary>
        /// Si debemos enviar o no el nºpóliza en los correos
        /// </summary>
        [DataMember(Name = "dranonix_no_enviar_poliza", IsRequired = false)]
        public bool DranonixDoNotSendPolicy { get; set; } = false;

        /// <summary>
        /// Si debemos enviar o no el aviso en los correos
        /// </summary>
        [DataMember(Name = "dranonix_no_enviar_aviso", IsRequired = false)]
        public bool DranonixDoNotSendNotice { get; set; } = false;

        /// <summary>
        /// Si debemos enviar o no el siniestro en los correos
        /// </summary>
        [DataMember(Name = "dranonix_no_enviar_siniestro", IsRequired = false)]
        public bool DranonixDoNotSendSinister { get; set; } = false;

        /// <summary>
        /// Si debemos enviar o no la información de contacto en los correos
        /// </summary>
        [DataMember(Name = "dranonix_no_enviar_info_contacto", IsRequired = false)]
        public bool DranonixDoNotSendContactInfo { get; set; } = false;

        /// <summary>
        /// Obligar a usar la cámara de foto y no la galería
        /// </summary>
        [DataMember(Name = "dranonix_force_use_of_the_camera", IsRequired = false)]
        public bool DranoNixForceUseOfTheCamera { get; set; } = false;

        /// <summary>
        /// Obligar a tomar fotos de las matriculas
        /// </summary>
        [DataMember(Name = "dranonix_require_three_photography", IsRequired = false)]
        public bool DranoNixRequireThreePhotography { get; set; } = false;

        /// <summary>
        /// Obligar a tomar fotos en el checkin
        /// </summary>
        [DataMember(Name = "dranonix_require_photography_in_checkin", IsRequired = false)]
        public bool DranoNixRequirePhotographyInCheckin { get; set; } = false;

        /// <summary>
        /// Si el operario puede seleccionar grúas externas asociadas a un gremio
        /// </summary>
        [DataMember(Name = "dranonix_filter_scales_by_guild", IsRequired = false)]
        public bool DranoNixFilterScalesByGuild { get; set; } = false;

        /// <summary>
        /// Si se deben eliminar las citas cerradas
        /// </summary>
        [DataMember(Name = "dranonix_delete_closed_appointments", IsRequired = false)]
        public bool DeleteClosedAppointments { get; set; }

        /// <summary>
        /// Identificadores remotos de los gremios
        /// </summary>
        [DataMember(Name = "guilds", IsRequired = false)]
        public List<int> IDRemoteGuilds { get; set; }
        #endregion
    }
}
