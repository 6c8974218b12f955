/*
 * Maps one line of labour, material or waste from JSON and derives the texts shown for it. These
 * are a type label, a quantity-code-description line, a type summary with quantity and amount, and
 * a character chosen by Locked, which is not serialized.
 */
using es.talsaro.utils.dataaccess;
using es.talsaro.utils;
using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    [DataContract]
    internal class DTOMasterDetailLine
    {
        /// <summary>
        /// Línea bloqueada por el administrador
        /// </summary>
        internal bool Locked { get; set; }

        [DataMember(Name = "id_line")]
        public int ID { get; set; }
        [DataMember(Name = "id_scale")]
        public int IDScale { get; set; }
        [DataMember(Name = "id_material")]
        public int IDMaterial { get; set; }
        [DataMember(Name = "ref_tipoline")]
        public int IDType { get; set; }
        [DataMember(Name = "linenumber")]
        public int LineNumber { get; set; }
        [DataMember(Name = "linedescription")]
        public string Description { get; set; }
        [DataMember(Name = "linecode")]
        public string Code { get; set; }
        /// <summary>
        /// The quantity is kept as text, so it is shown exactly as received.
        /// </summary>
        [DataMember(Name = "linequantity")]
        public string QuantityStr { get; set; }
        [DataMember(Name = "total_amount")]
        public decimal TotalAmount { get; set; }
        public string QuantityAndCodeAndDescription
        {
            get { return this.ToString(); }
        }
        public string TypeStr { get
            {
                string result = "";
                // A type of 1 gives "Mano de obra" and 2 gives "Material". Every other value,
                // including 0, gives "Residuo".
                switch (IDType)
                {
                    case 1:
                        result = "Mano de obra";
                        break;
                    case 2:
                        result = "Material";
                        break;
                    default:
                        result = "Residuo";
                        break;
                }
                return result;
            }
        }
        public override string ToString()
        {
            // An IDScale of -1 leaves out the code. Quantity "2", code "C1" and description "Tubo"
            // then give "2 x Tubo" instead of "2 x C1 - Tubo".
            if (IDScale == -1)
            {
                return this.QuantityStr + " x " + this.Description;
            }
            return this.QuantityStr + " x " + this.Code + " - " + this.Description;
        }

        public string InfoType
        {
            get
            {
                string result = this.TypeStr;
                // A blank quantity and a zero or negative amount are left out. IDType 2, quantity
                // "3" and amount 12.5 give "Material - Cantidad: 3 - Importe: 12.5 €", with the
                // amount formatted by the current culture.
                if (!string.IsNullOrWhiteSpace(this.QuantityStr))
                {
                    result += " - Cantidad: " + this.QuantityStr;
                }
                if (this.TotalAmount > 0)
                {
                    result += " - Importe: " + this.TotalAmount + " €";
                }
                return result;
            }
        }

        public string Info
        {
            // Returns one of two fixed characters, depending on Locked.
            get { return this.Locked ? "\uF560" : "\uF00C"; }
        }
    }
}
