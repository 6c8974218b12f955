/*
 * Groups a title, a message and an integer visibility value that describe a notification status.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{
    public class DTONotificationStatus
    {
        public string Tittle
        {
            get;
            set;
        }

        public string Message
        {
            get;
            set;
        }

        public int Visibility
        {
            get;
            set;
        }
    }
}
