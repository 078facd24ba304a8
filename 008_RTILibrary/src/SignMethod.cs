/*
 * Three signing choices, implicitly numbered 0 to 2 in order.
 */
namespace RTILibrary
{
    public enum SignMethod
    {
        KeepOld,
        TestKeys,
        OwnKeys
    }
}
