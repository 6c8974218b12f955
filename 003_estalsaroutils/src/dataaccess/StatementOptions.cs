using System.Collections.Generic;

namespace es.talsaro.utils.dataaccess
{
    /// <summary>
    /// Filters and Parameters start null, not empty. SQL and OrderBy start as empty strings.
    /// LimitTo and LimitLength start at 0.
    /// </summary>
    public class StatementOptions
    {
        public string SQL { get; set; } = "";
        public List<Filter> Filters { get; set; }
        public string OrderBy { get; set; } = "";
        public List<StatementParameter> Parameters { get; set; }
        public int LimitTo { get; set; }
        public int LimitLength { get; set; }
    }

    /// <summary>
    /// Name and type are fixed at construction. Only code in this assembly can change the value
    /// afterwards.
    /// </summary>
    public class StatementParameter
    {
        private string _param;
        private ParamType _type;
        private object _value;

        /// <summary>
        /// Nombre del paŕametro
        /// </summary>
        public string Nombre { get { return _param; } }
        /// <summary>
        /// El tipo del parámetro
        /// </summary>
        public ParamType Tipo { get { return _type; } }
        /// <summary>
        /// El valor del parámetro
        /// </summary>
        public object Valor { get { return _value; } internal set { _value = value; } }

        /// <summary>
        /// Definición de un parámetro
        /// </summary>
        /// <param name="name">El nombre del parámetro</param>
        /// <param name="type">El tipo que se la va a aplicar</param>
        /// <param name="value">El valor que se quiere aplicar</param>
        public StatementParameter(string name, ParamType type, object value)
        {
            _param = name;
            _type = type;
            _value = value;
        }
    }
}
