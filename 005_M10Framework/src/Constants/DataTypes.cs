/*
 * Kinds of property value. SpecificPropertyValue switches on them to convert raw bytes to XML text
 * and back, and uses their names as XML element names.
 */
using System;

namespace M10Framework.Constants
{
    public enum DataTypes
    {
        Int = 0,
        Int2 = 1,
        Int3 = 2,
        Int4 = 3,

        Float = 4,
        Float2 = 5,
        Float3 = 6,
        Float4 = 7,

        Bool = 8,

        String = 9,
        HexValue = 10,
        Image = 11,

        Container = 12,
        Unknown = 13
    }
}
