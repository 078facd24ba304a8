/*
 * Four log message levels, implicitly numbered 0 to 3 in order.
 */
namespace RTILibrary
{
    public enum LogStatus
    {
        Normal,
        Warning,
        Error,
        Success
    }
}
