/*
 * Carries one data network type value between components.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{
    public class DTONetworkInfo
    {
        public EDataNetworkType DataNetworkType
        {
            get;
            set;
        }

    }
}
