/*
 * Maps one waste line read from the JSON keys name, typeTrasport, destination, quantity, unit and
 * deliveryNote, and builds a label for display.
 */
using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    [DataContract]
    /// <summary>
    /// Dto interno usado para una linea de residuo
    /// </summary>
    internal class DTOAppointmentDetailWaste
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }
        [DataMember(Name = "typeTrasport")]
        public string TypeTrasport { get; set; }
        [DataMember(Name = "destination")]
        public string Destination { get; set; }
        [DataMember(Name = "quantity")]
        public int Quantity { get; set; }
        [DataMember(Name = "unit")]
        public string Unit { get; set; }
        [DataMember(Name = "deliveryNote")]
        public string DeliveryNote { get; set; }
        /// <summary>
        /// There is no space between quantity and unit, so Name "Escombro", Quantity 3 and Unit
        /// "kg" give "Escombro x 3kg". A null Name or Unit becomes empty text.
        /// </summary>
        public string NameWithQuantityunit{ get { return this.Name + " x " + this.Quantity + this.Unit; } }
    }
}
