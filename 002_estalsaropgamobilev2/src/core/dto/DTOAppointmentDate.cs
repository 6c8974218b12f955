using es.talsaro.utils.dataaccess;
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Appointment row read from the appointments table; the start date and hour arrive as two
    /// strings and are combined into FromDateTime.
    /// </summary>
    [DBTable(Name = "appointments")]
    [DataContract()]
    class DTOAppointmentDate:DTOAppointmentBase
    {

        public DateTime FromDateTime { set; get; }

        [DataMember(Name = "hour", IsRequired = true)]
        public String FromHourAppointment { set; get; }


        [DataMember(Name = "appointmentdate", IsRequired = true)]
        public String FromDateAppointment
        {
            set
            {
                // Relies on FromHourAppointment being set first. If the date member is
                // deserialized before the hour, the text ends in a space and ParseExact throws.
                // Example: "05/03/2024" and "09:30" become 5 March 2024 09:30.
                FromDateTime = DateTime.ParseExact(value + " " + FromHourAppointment, "dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);
            }
            get
            {

                // Returns the date in the current culture's short format, not the dd/MM/yyyy form
                // that was parsed, and it drops the hour.
                return FromDateTime.ToShortDateString();
            }
        }
    }
}
