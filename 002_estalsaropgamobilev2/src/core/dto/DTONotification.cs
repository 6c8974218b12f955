/*
 * Maps rows of the notifications table, one per combination of remote ID, provider UID and
 * notification type, which together form the composite primary key. The three filter names let
 * queries select rows by any of those key columns.
 */
using es.talsaro.utils.dataaccess;

namespace es.talsaro.pgamobile.v2.core.dto
{

    [DBTable(Name = "notifications")]
    internal class DTONotification
    {

        #region Constants

        /// <summary>
        /// Only used as a tag string inside this class, since it has no access modifier.
        /// </summary>
        const string TAG = "DTONotification";

        public const string FilterIdRemote = "DTONotificationIdRemote";
        public const string FilterUIDProvider = "DTONotificationUIDProvider";
        public const string FilterType = "DTONotificationType";

        #endregion

        #region Propierties

        [DBFilter(Name = FilterIdRemote)]
        [DBField(FieldName = "id_remote", Type = ParamType.Int, DefaultValue = 0, IsPrimaryKey = true)]
        internal int IDRemote { get; set; }

        [DBFilter(Name = FilterUIDProvider)]
        [DBField(FieldName = "uid_provider", Type = ParamType.Text, DefaultValue = "", IsPrimaryKey = true)]
        internal string UIDPRovider { get; set; }

        /// <summary>
        /// Number of apointment notes
        /// </summary>
        [DBField(FieldName = "count", Type = ParamType.Int, DefaultValue = 0)]
        internal int Count { get; set; }

        /// <summary>
        /// Indicate the type of notification
        /// </summary>
        [DBFilter(Name = FilterType)]
        [DBField(FieldName = "type", Type = ParamType.Int, DefaultValue = 0, IsPrimaryKey = true)]
        internal ENotificationType Type { get; set; }

        #endregion

    }

}
