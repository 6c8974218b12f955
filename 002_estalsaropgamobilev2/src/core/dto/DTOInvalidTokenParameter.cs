/*
 * Carries one flag, ExecuteException, as a parameter object.
 */
using Xamarin.Forms;

namespace es.talsaro.pgamobile.v2.core.dto
{
    internal class DTOInvalidTokenParameter
    {
        public bool ExecuteException { get; set; }
    }
}
