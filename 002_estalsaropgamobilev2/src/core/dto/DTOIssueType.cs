/*
 * Pairs issue types with their Spanish labels for display; List holds just two entries, Unknown
 * first, and ToString returns the label, so a converted entry shows Text.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{
    internal class DTOIssueType
    {
        public string Text { get; set; }
        public EIssueType Type { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }

    internal static class IssueTypes
    {
        public static DTOIssueType[] List { get; } = new DTOIssueType[]
        {
            new DTOIssueType { Text = "Desconocido", Type = EIssueType.Unknown},
            new DTOIssueType { Text = "Cita con errores", Type = EIssueType.UploadWithErrors},
        };
    }
}
