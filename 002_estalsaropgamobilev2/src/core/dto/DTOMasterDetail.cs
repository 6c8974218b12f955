/*
 * Data contract for a master-detail record read from the keys id, locked, user_can_unlock and
 * lines. It holds a lock state, whether the user may unlock it, and its DTOMasterDetailLine lines.
 */
using System.Collections.Generic;
using es.talsaro.utils.dataaccess;
using es.talsaro.utils;
using System.Runtime.Serialization;


namespace es.talsaro.pgamobile.v2.core.dto
{
    [DataContract]
    internal class DTOMasterDetail
    {
        [DataMember(Name = "id")]
        public int ID { get; set; }
        [DataMember(Name = "locked")]
        public bool IsLocked { get; set; }
        [DataMember(Name = "user_can_unlock")]
        public bool UserCanUnlock { get; set; }

        [DataMember(Name = "lines")]
        public List<DTOMasterDetailLine> Lines { get; set; }
    }
}
