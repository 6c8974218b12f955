/*
 * Kinds of resolution-tree node, stored as integers in NodeRegistry.Type. Every value is explicit,
 * so order in the list does not matter; for example, Text is 2 and BooleanStr is 3.
 */
using System;

namespace es.talsaro.utils.app.resolutiontree
{
    // Types are INTEGER

    public enum ENodeType
    {
        NextBlock = -2,
        End = -1,
        Information = 0,
        Boolean = 1,
        BooleanStr = 3,
        Text = 2,
        PropertyType = 4,
        ResolutionType = 5,
        Image = 6,
        Selective = 7,
        SelectiveStr = 8,
        Scale = 9,
        Time = 10,
        CumulativeSelectiveStr = 11,
        GoTo = 12,
        Array = 13
    }
}
