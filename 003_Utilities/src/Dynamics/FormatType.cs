/*
 * Identifies the serialization format used: XML or JSON.
 */
namespace Utilities.Dynamics
{
    public enum FormatType
    {
        Xml = 0,
        Json = 1
    }
}
