/*
 * Gathers the data of one push notification: the provider UID and remote ID it refers to, its
 * notification type, subject and message, and flags for being tapped, being shown and triggering
 * synchronization. The first three match the key columns of DTONotification.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{
    public class DTOPushParameters
    {

        #region Propierties

        public string UIDprovider
        {
            get;
            set;
        }

        public int IDRemote
        {
            get;
            set;
        }

        public ENotificationType Type
        {
            get;
            set;
        }

        public string Message
        {
            get;
            set;
        }

        public string Subject
        {
            get;
            set;
        }

        public bool IsTapped
        {
            get;
            set;
        }

        public bool ShowNotification
        {
            get;
            set;
        }

        public bool DoSynchronization
        {
            get;
            set;
        }

        #endregion

    }

}
