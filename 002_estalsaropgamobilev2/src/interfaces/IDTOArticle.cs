/*
 * Article data contract: remote ID, code, description, type ID and default quantity, plus a
 * read-only combined code-and-description text.
 */
namespace es.talsaro.pgamobile.v2.interfaces
{
    public interface IDTOArticle
    {
        int IDRemote { get; set; }

        string Code { get; set; }

        string Description { get; set; }

        /// <summary>
        /// Held as a string, not a number, so any arithmetic needs a parse first.
        /// </summary>
        string DefaultQuantity { get; set; }

        string CodeAndDescription { get; }

        int IDType { get; set; }
    }
}
