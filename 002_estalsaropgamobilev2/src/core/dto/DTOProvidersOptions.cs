/*
 * Wraps a single RemoveTokens flag passed as provider options.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{

    internal class DTOProvidersOptions
    {

        #region Propierties

        public bool RemoveTokens
        {
            get;
            set;
        }

        #endregion

    }

}
