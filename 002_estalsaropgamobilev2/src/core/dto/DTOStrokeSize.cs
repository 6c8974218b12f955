/*
 * Lists the selectable pen widths, each a Spanish label with a float stroke width; ToString
 * returns the label for display.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{
    internal class DTOStrokeSize
    {
        public string Text { get; set; }
        public float Width { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }

    internal static class StrokeSizes
    {
        /// <summary>
        /// Widths grow in list order: 1, 2, 4, 10, 20.
        /// </summary>
        public static DTOStrokeSize[] List { get; } = new DTOStrokeSize[]
        {
            new DTOStrokeSize { Text = "Lápiz Micro", Width = 1.0f},
            new DTOStrokeSize { Text = "Lápiz Pequeño", Width = 2.0f},
            new DTOStrokeSize { Text = "Lápiz Mediano", Width = 4.0f},
            new DTOStrokeSize { Text = "Lápiz Grande", Width = 10.0f},
            new DTOStrokeSize { Text = "Lápiz Gigante", Width = 20.0f},
        };
    }
}
