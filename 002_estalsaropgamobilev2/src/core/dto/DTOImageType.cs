/*
 * Pairs each image kind (photo, signature, sketch) with its Spanish label; ToString returns the
 * label, and List holds the three entries in that fixed order.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{
    internal class DTOImageType
    {
        public string Text { get; set; }
        public EImageType Type { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }

    internal static class ImageTypes
    {
        public static DTOImageType[] List { get; } = new DTOImageType[]
        {
            new DTOImageType { Text = "Fotografia", Type = EImageType.Photo},
            new DTOImageType { Text = "Firma", Type = EImageType.Sign},
            new DTOImageType { Text = "Boceto", Type = EImageType.Sketch},
        };
    }
}
