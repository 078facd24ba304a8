/*
 * Four debugger states; NotAttached is 0, so it is the default value.
 */
namespace DALSAFEN.Windows.Debugger
{
    internal enum DebuggerState
    {

        NotAttached,

        Attached,

        BreakpointHit,

        UnhandledExceptionOccured

    }
}
