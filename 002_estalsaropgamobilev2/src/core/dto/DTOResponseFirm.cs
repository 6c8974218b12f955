using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// A firm row from the "firms" query.
    /// </summary>
    [DataContract]
    public class DTOResponseFirm
    {
        [DataMember(Name = "id")]
        public int IDRemote { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "address")]
        public string Address { get; set; }

        [DataMember(Name = "population")]
        public string Population { get; set; }

        [DataMember(Name = "province")]
        public string Province { get; set; }

        [DataMember(Name = "postalcode")]
        public string PostalCode { get; set; }

        [DataMember(Name = "phone1")]
        public string Phone1 { get; set; }

        [DataMember(Name = "phone2")]
        public string Phone2 { get; set; }

        [DataMember(Name = "phone3")]
        public string Phone3 { get; set; }

        [DataMember(Name = "fax")]
        public string Fax { get; set; }

        [DataMember(Name = "dni")]
        public string DNI { get; set; }
    }
}
