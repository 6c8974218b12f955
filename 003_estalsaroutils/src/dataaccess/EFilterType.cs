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
        In,
        EQUAL = Equal,
        IN = In,
        /// <summary>
        /// Not equal.
        /// </summary>
        Distinct = NotEqual,
        /// <summary>
        /// Equality AND-ed with the other filters.
        /// </summary>
        And = Equal
    }
}
