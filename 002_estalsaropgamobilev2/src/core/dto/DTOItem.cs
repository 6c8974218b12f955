namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Dto para mostrar al usuario opciones de ajustes.
    /// </summary>
    public class DTOItem
    {
        public string HeadText { get; set; }
        public string DescriptionText { get; set; }
        /// <summary>
        /// Name and state of the switch shown for a settings row.
        /// </summary>
        public string SwitchName { get; set; }
        public bool SwitchToogled { get; set; }
    }
}
