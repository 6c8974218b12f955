/*
 * Extends the employee with a Locked flag, which is not serialized, and three times plus a return
 * duration read from JSON. From these it derives minutes, rounded hours, a state name and a
 * one-line summary.
 */
using es.talsaro.utils.dataaccess;
using System;
using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    [DataContract]
    /// <summary>
    /// DTO Empleado extendido para Evralio
    /// </summary>
    internal class DTOEmployExtend : DTOEmploy
    {
        /// <summary>
        /// Empleado bloqueado
        /// </summary>
        public bool Locked { get; set; }

        [DataMember(Name = "previus_departure_time")]
        public TimeSpan PreviusDepartureTime { get; set; }

        [DataMember(Name = "arrival_time")]
        public TimeSpan ArrivalTime { get; set; }

        [DataMember(Name = "departure_time")]
        public TimeSpan DepartureTime { get; set; }

        [DataMember(Name = "total_arrival_time")]
        public double TotalArrivalTime { get; set; }

        public double TotalMinutes
        {
            // Measured from PreviusDepartureTime to DepartureTime, so 08:00 and 10:30 give 150. A
            // departure earlier than the previous one gives a negative value.
            get { return DepartureTime.Subtract(PreviusDepartureTime).TotalMinutes; }
        }
        public double TotalHours
        {
            // Rounds to two decimals, so 100 minutes gives 1.67.
            get { return Math.Round(TotalMinutes / 60, 2); }
        }
        public string Info
        {
            // Returns one of two names, depending on Locked.
            get { return Locked ? "user-lock" : "user-plus"; }
        }
        public string Summary
        {
            get {
                string result = "";
                // The summary stays empty when the rounded hours print as "0", for example when
                // PreviusDepartureTime and DepartureTime are equal.
                if (this.TotalHours.ToString() != "0") {
                    result = "H.S. Alm/cli: " + this.PreviusDepartureTime.ToString(@"hh\:mm")
                               + " - H.LL. Cli: " + this.ArrivalTime.ToString(@"hh\:mm")
                               + " - H.S. Cli: " + this.DepartureTime.ToString(@"hh\:mm")
                               + " - Horas: " + this.TotalHours.ToString()
                               + " - Duración vuelta: " + this.TotalArrivalTime.ToString();
                }
                return result;
            }
        }
    }
}
