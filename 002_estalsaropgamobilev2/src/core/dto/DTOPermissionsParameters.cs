/*
 * Holds the permission-flow flags shared by callers.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{
    public class DTOPermissionsParameters
    {
        public bool Needeed
        {
            get;
            set;
        }

        public bool PermissionsPromptedInProgress
        {
            get;
            set;
        }

        /// <summary>
        /// Starts true, so a new instance reports every permission granted until this is set to
        /// false.
        /// </summary>
        public bool AllPermissionsGranted
        {
            get;
            set;
        } = true;
    }
}
