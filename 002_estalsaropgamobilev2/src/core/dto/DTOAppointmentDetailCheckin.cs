/*
 * Payload of a CheckIn detail, carrying location, image, date and comment. ToString builds the
 * entry's message text. When the location's CompleteAddress is exactly "Sin ubicación" it says the
 * location could not be obtained; otherwise it appends the location's own text. Location must be
 * non-null for ToString.
 */
using System;
using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    [DataContract()]
    class DTOAppointmentDetailCheckin
    {
        [DataMember(Name = "location")]
        public DTOAppointmentDetailLocation Location { set; get; }

        [DataMember(Name = "image")]
        public DTOAppointmentDetailImage Image { set; get; }

        [DataMember(Name = "date")]
        public DateTime Date { set; get; }

        [DataMember(Name = "comment")]
        public String Comment { set; get; }

        public override string ToString()
        {
            if (this.Location.CompleteAddress == "Sin ubicación")
                return "Se ha iniciado el proceso de reparación pero no se pudo obtener la ubicación.";
            else
                return "Se ha iniciado el proceso de reparación en " + this.Location.ToString();
        }
    }
}
