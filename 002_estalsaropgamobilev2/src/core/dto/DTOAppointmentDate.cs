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

        private String fromHourAppointment;
        private String fromDateAppointment;

        [DataMember(Name = "hour", IsRequired = true)]
        public String FromHourAppointment
        {
            set
            {
                fromHourAppointment = value;
                if (fromDateAppointment != null)
                {
                    FromDateTime = DateTime.ParseExact(fromDateAppointment + " " + value, "dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);
                }
            }
            get
            {
                return fromHourAppointment;
            }
        }


        [DataMember(Name = "appointmentdate", IsRequired = true)]
        public String FromDateAppointment
        {
            set
            {
                // If the date member is deserialized before the hour, the date is kept and
                // FromDateTime is combined when the hour arrives.
                // Example: "05/03/2024" and "09:30" become 5 March 2024 09:30.
                fromDateAppointment = value;
                if (fromHourAppointment != null)
                {
                    FromDateTime = DateTime.ParseExact(value + " " + fromHourAppointment, "dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);
                }
            }
            get
            {

                // Returns the date in the same dd/MM/yyyy form that is parsed, and it drops the hour.
                return FromDateTime.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            }
        }
    }
}
