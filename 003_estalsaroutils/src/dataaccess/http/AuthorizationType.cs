namespace es.talsaro.utils.dataaccess.http
{
    /// <summary>
    /// None
    /// Basic
    /// Bearer
    /// Key
    /// </summary>
    public enum AuthorizationType
    {
        /// <summary>
        /// How an HTTP request is authorised.
        /// </summary>
        None,
        Basic,
        Bearer,
        Key
    }
}
