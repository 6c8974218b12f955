/*
 * Image payload exchanged as JSON, used both by Image details and inside a check-in.
 * DTOAppointmentDetail.Value rewrites a null category to 0 before parsing, because Category is an
 * enum. Base64 and ImageSourceTMP have no DataMember, so they stay out of the JSON. The display
 * properties add Spanish labels in front of the raw values.
 */
using es.talsaro.utils;
using System;
using System.Runtime.Serialization;
using Xamarin.Forms;

namespace es.talsaro.pgamobile.v2.core.dto
{
    [DataContract()]
    public class DTOAppointmentDetailImage
    {
        [DataMember(Name = "localPath")]
        public String LocalPath { set; get; }


        [DataMember(Name = "id")]
        public int ExternalID { set; get; }

        [DataMember(Name = "type")]
        public EImageType Type { set; get; }

        [DataMember(Name = "sign_type")]
        public ESignType SignType { set; get; }

        [DataMember(Name = "name")]
        public String Name { set; get; }

        [DataMember(Name = "identity_document")]
        public String IndentityDocument { set; get; }

        [DataMember(Name = "description")]
        public String Description { set; get; }

        [DataMember(Name = "category", IsRequired = false)]
        public ECategoryImageType Category { set; get; }

        [DataMember(Name = "date")]
        public DateTime Date { set; get; }


        internal String Base64 { set; get; }

        /// <summary>
        /// No culture is passed, so each slash in the pattern is replaced by the current culture's
        /// date separator. Example: 5 March 2024 shows "Fecha: 05/03/2024" when that separator is a
        /// slash.
        /// </summary>
        public String DateFormated
        {
            get
            {
                return "Fecha: " + Date.ToString("dd/MM/yyyy");
            }
        }

        public String NamePhoto
        {
            get
            {
                return "Nombre: " + Description;
            }
        }

        public String CategoryPhoto
        {
            get
            {
                return "Categoria: " + CategoryImageTypes.toString(Category);
            }
        }

        public ImageSource ImageSourceTMP
        {
            get;set;
        }
    }
}
