/*
 * Lists the pen colors offered to the user, each a Spanish label paired with a Xamarin.Forms
 * color; ToString returns the label, so any place that turns an entry into a string shows Text.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{
    internal class DTOColorType
    {
        public string Text { get; set; }
        public Xamarin.Forms.Color Color { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }

    internal static class ColorTypes
    {
        /// <summary>
        /// Entries are enumerated in the order written here, with black first.
        /// </summary>
        public static DTOColorType[] List { get; } = new DTOColorType[]
        {
            new DTOColorType { Text = "Color Negro", Color = Xamarin.Forms.Color.Black},
            new DTOColorType { Text = "Color Azul", Color = Xamarin.Forms.Color.Blue},
            new DTOColorType { Text = "Color Aqua", Color = Xamarin.Forms.Color.Aqua},
            new DTOColorType { Text = "Color Fucsia", Color = Xamarin.Forms.Color.Fuchsia},
            new DTOColorType { Text = "Color Amarillo", Color = Xamarin.Forms.Color.Yellow},
            new DTOColorType { Text = "Color Rojo", Color = Xamarin.Forms.Color.Red},
            new DTOColorType { Text = "Color Gris", Color = Xamarin.Forms.Color.Gray},
        };
    }
}
