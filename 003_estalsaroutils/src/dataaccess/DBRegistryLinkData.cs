namespace es.talsaro.utils.dataaccess
{
    /// <summary>
    /// Mapping data for one property: custom setter and getter delegates plus its mapping
    /// attribute.
    /// </summary>
    internal class DBRegistryLinkData
    {
        /// <summary>
        /// función que se mapea el dato en la propiedad directamente
        /// </summary>
        public void_setter SetterCustom;
        /// <summary>
        /// función que se recupera el dato directamente de la propiedad
        /// </summary>
        public object_getter GetterCustom;
        /// <summary>
        /// atributos de mapeo
        /// </summary>
        public DBFieldAttribute DBFieldAttributes;
    }
}
