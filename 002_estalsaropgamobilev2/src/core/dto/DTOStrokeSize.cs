namespace es.talsaro.pgamobile.v2.core.dto
{
    /// <summary>
    /// Type holds the stroke width, not an enum.
    /// </summary>
    internal class DTOStrokeSize
    {
        public string Text { get; set; }
        public float Type { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }

    internal static class StrokeSizes
    {
        /// <summary>
        /// Widths grow from 1 to 20 and are not evenly spaced: 1, 2, 4, 10, 20.
        /// </summary>
        public static DTOStrokeSize[] List { get; } = new DTOStrokeSize[]
        {
            new DTOStrokeSize { Text = "Lápiz Micro", Type = 1.0f},
            new DTOStrokeSize { Text = "Lápiz Pequeño", Type = 2.0f},
            new DTOStrokeSize { Text = "Lápiz Mediano", Type = 4.0f},
            new DTOStrokeSize { Text = "Lápiz Grande", Type = 10.0f},
            new DTOStrokeSize { Text = "Lápiz Gigante", Type = 20.0f},
        };
    }
}
