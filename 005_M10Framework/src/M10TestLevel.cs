/*
 * Three named levels, Raw, High and Xml, numbered 0 to 2.
 */
using M10Framework.Constants;

namespace M10Framework
{
    public enum M10TestLevel
    {
        Raw = 0,
        High = 1,
        Xml = 2
    }
}
