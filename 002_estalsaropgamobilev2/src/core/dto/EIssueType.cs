/*
 * Issue kinds; a default value is Unknown, and UploadWithErrors is 1.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{
    public enum EIssueType
    {
        Unknown,
        UploadWithErrors
    }
}
