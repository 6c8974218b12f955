/*
 * Payload of a CloseAppointment detail exchanged as JSON: the insured's observations, a work
 * summary, a distance with a flag marking it as wrongly measured, the completion type and a new
 * appointment date. The detail shows a fixed message, so none of these fields appear in it.
 */
using System;
using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    [DataContract()]
    public class DTOAppointmentDetailCloseAppointment
    {
        [DataMember(Name = "observations_by_insured")]
        public String ObservationsByInsured { set; get; }

        [DataMember(Name = "work_done_summary")]
        public String WorkDoneSummary { set; get; }

        [DataMember(Name = "distance_of_the_domicile_of_the_insured")]
        public double DistanceOfTheDomicileOfTheInsured { set; get; }


        [DataMember(Name = "wrong_measured_distance")]
        public Boolean WrongMeasuredDistance { set; get; }


        [DataMember(Name = "completion_type")]
        public ECompletionType CompletionType { set; get; }

        [DataMember(Name = "new_appointment_date")]
        public DateTime NewAppointmentDate { set; get; }
    }
}
