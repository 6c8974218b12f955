namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Kinds of remote document: plain document, photograph, canvas, or insured or agent signature.
    /// </summary>
    internal enum ERemoteDocumentType
    {
        Document,
        Photography,
        Canvas,
        InsuredSign,
        AgentSign
    }
}
