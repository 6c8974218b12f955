using System;
using System.Globalization;
using System.Runtime.Serialization;
namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Dto interno que solo usa es.talsaro.pgamobile.v2.core.PGAUtils.importAppointments
    /// y .core.PGAUtils.importGuildAppointments.
    ///
    /// Se agregan estos parametros al objeto padre DTOAppointment sin exponerlos
    /// (para que no haya que cambiar la base de datos del software de gestion).
    /// Y se excluyen en la serialización puesto que ellos en si mismo no se guardarán
    /// en la base de datos local del terminal.
    /// </summary>
    [DataContract]
    internal class DTOAppointmentWithExtraFetchFields : DTOAppointment
    {
        private string _hour;
        private string _date;

        /// <summary>
        /// Rebuilds the start time from both strings whenever either one is set, so the setters can
        /// run in any order. Date "15/03/2020" with hour "09:30" gives a start of 09:30 and an end
        /// of 10:30.
        /// </summary>
        private static void formatDate(DTOAppointmentWithExtraFetchFields dto)
        {
            // Fills whichever part is still blank first; otherwise the first setter would parse
            // with the other part empty and ParseExact would throw.
            dto.initializate();
            // The input must match exactly: two-digit day and month and a 24-hour time, or a
            // FormatException is thrown.
            dto.FromDateTime = DateTime.ParseExact(dto._date + " " + dto._hour, "dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);
            // The end is always one hour after the start.
            dto.ToDateTime = dto.FromDateTime.AddHours(1);
        }

        [DataMember(Name = "pgamobilestatus")]
        public int PGAMobileStatus { get; set; }
        /// <summary>
        /// IsRequired makes deserialization fail when the key is absent.
        /// </summary>
        [DataMember(Name = "hour", IsRequired = true)]
        public string FromHourAppointment
        {
            get { return _hour; }
            set
            {
                _hour = value;
                formatDate(this);
            }
        }
        [DataMember(Name = "appointmentdate", IsRequired = true)]
        public string FromDateAppointment
        {
            get { return _date; }
            set
            {
                _date = value;
                formatDate(this);
            }
        }

        /// <summary>
        /// The defaults are written into the fields, so the getters then return "00:00" or
        /// "01/01/2019" instead of blank.
        /// </summary>
        private void initializate()
        {
            if (string.IsNullOrWhiteSpace(_hour))
            {
                _hour = "00:00";
            }

            if (string.IsNullOrWhiteSpace(_date))
            {
                _date = "01/01/2019";
            }
        }
    }
}
