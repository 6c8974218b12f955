/*
 * Three-way choice for automatic online checking: yes, no, or ask the user.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{
    internal enum EAutoCheckOnlineState
    {
        Yes,
        No,
        AskUser
    }
}
