/*
 * Signer roles with explicit codes 0–5; a default value means Insured.
 */
using es.talsaro.utils;

namespace es.talsaro.pgamobile.v2.core.dto
{
    public enum ESignType
    {
        Insured = 0,
        Agent = 1,
        Operator = 2,
        Owner = 3,
        Occupant = 4,
        Injured = 5
    }
}
