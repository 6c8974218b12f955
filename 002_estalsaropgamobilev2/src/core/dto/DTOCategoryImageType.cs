/*
 * Pairs each category image type enum value with its Spanish display label and converts in both
 * directions. List is the single table that ListStr, getFromStr and toString all read, so adding
 * an entry there updates every lookup.
 */
namespace es.talsaro.pgamobile.v2.core.dto
{
    internal class DTOCategoryImageType
    {
        public string Text { get; set; }
        public ECategoryImageType Type { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }

    internal static class CategoryImageTypes
    {
        /// <summary>
        /// Cache for ListStr; it stays null until the first read builds it from List.
        /// </summary>
        private static string[] array = null;
        public static string[] ListStr
        {
            get
            {
                if (array == null)
                {
                    array = new string[List.Length];

                    for (int i = 0; i < List.Length; i++)
                        array[i] = List[i].Text;
                }

                return array;
            }
        }

        /// <summary>
        /// Accepts either the label or the enum name, so "Inicio" and "Begin" both give Begin; any
        /// other string falls back to Other.
        /// </summary>
        public static ECategoryImageType getFromStr(string type)
        {
            foreach (DTOCategoryImageType dto in List)
            {
                if (dto.Text.Equals(type) || dto.Type.ToString().Equals(type))
                    return dto.Type;
            }

            return ECategoryImageType.Other;
        }

        public static string toString(ECategoryImageType t)
        {
            foreach (DTOCategoryImageType dto in List)
            {
                if (dto.Type == t)
                    return dto.Text;
            }

            // When no entry matches, the first entry's label, "Otros", is returned.
            return List[0].Text;
        }

        public static DTOCategoryImageType[] List { get; } = new DTOCategoryImageType[]
        {
            new DTOCategoryImageType { Text = "Otros", Type = ECategoryImageType.Other},
            new DTOCategoryImageType { Text = "Inicio", Type = ECategoryImageType.Begin},
            new DTOCategoryImageType { Text = "Intervención", Type = ECategoryImageType.Intervention},
            new DTOCategoryImageType { Text = "Fin", Type = ECategoryImageType.End},
        };
    }
}
