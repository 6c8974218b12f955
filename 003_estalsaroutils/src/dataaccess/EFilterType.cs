namespace es.talsaro.utils.dataaccess
{
    /// <summary>
    /// Comparison operators for building filters.
    /// </summary>
    public enum EFilterType
    {
        Equal,
        Less,
        LessOrEqual,
        Greater,
        GreaterOrEqual,
        Like,
        Between,
        NotEqual,
        In
    }
}
