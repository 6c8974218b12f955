/*
 * Pairs each signer role, such as insured, agent, operator, owner, occupant or injured party, with
 * its Spanish label. ToString returns Text, so an entry converted to a string shows the label.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{
    internal class DTOSignType
    {
        public string Text { get; set; }
        public ESignType Type { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }

    internal static class SignTypes
    {
        /// <summary>
        /// Six entries in a fixed order, insured first.
        /// </summary>
        public static DTOSignType[] List { get; } = new DTOSignType[]
        {
            new DTOSignType { Text = "Asegurado", Type = ESignType.Insured},
            new DTOSignType { Text = "Representante", Type = ESignType.Agent},
            new DTOSignType { Text = "Operario", Type = ESignType.Operator},
            new DTOSignType { Text = "Propietario", Type = ESignType.Owner},
            new DTOSignType { Text = "Inquilino", Type = ESignType.Occupant},
            new DTOSignType { Text = "Perjudicado", Type = ESignType.Injured},
        };
    }
}
