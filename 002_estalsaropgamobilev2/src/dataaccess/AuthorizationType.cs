namespace es.talsaro.pgamobile.v2.dataaccess
{
    /// <summary>
    /// Tipo de autorización de Plataforma
    /// </summary>
    public enum AuthorizationType
    {
        /// <summary>
        /// None is zero, so an unset value means no authorization header.
        /// </summary>
        None, Basic, Bearer, Key
    };
}
