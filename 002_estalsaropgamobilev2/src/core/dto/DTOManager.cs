/*
 * Data contract for a message to the manager. It holds a code, an ETypeMessageManager type, the
 * message text, the app, OS and terminal versions, and an IP address. Each value sits under the
 * lower-case key given in its attribute.
 */
using System;
using System.Runtime.Serialization;

namespace es.talsaro.pgamobile.v2.core.dto
{
    [DataContract]
    /// <summary>
    /// Dto usado para solicitar y serializar soporte al administrador.
    /// </summary>
    public class DTOManager
    {
        [DataMember(Name = "code")]
        public int Code { get; set; }
        [DataMember(Name = "type")]
        public ETypeMessageManager Type { get; set; }
        [DataMember(Name = "message")]
        public string Message { get; set; }
        [DataMember(Name = "appversion")]
        public string AppVersion { get; set; }
        [DataMember(Name = "osversion")]
        public string VersionOS { get; set; }
        [DataMember(Name = "terminalversion")]
        public string VersionTerminal { get; set; }
        [DataMember(Name = "ip")]
        public string IP { get; set; }
    }
}
