/*
 * Message manager categories, numbered 0–5 in declaration order, with Error as default.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{
    public enum ETypeMessageManager
    {
        Error, Send, Register, Login, Telemetry, Debug
    }
}
