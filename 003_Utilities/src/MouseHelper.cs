/*
 * Sets or clears the WPF cursor override. Once ThreadHelper has captured the UI context, the
 * change is queued there; otherwise it runs directly on the calling thread.
 */
using System.Windows.Input;

namespace Utilities
{
    public static class MouseHelper
    {
        public static void SetCursor(Cursor cursor, bool async = true)
        {
            if (async && ThreadHelper.IsInitialized)
            {
                ThreadHelper.ExecuteInUIContext(() => { Mouse.OverrideCursor = cursor; });
            }
            else
            {
                Mouse.OverrideCursor = cursor;
            }
        }

        public static void ResetCursorOverride()
        {
            if (ThreadHelper.IsInitialized)
            {
                ThreadHelper.ExecuteInUIContext(() => { Mouse.OverrideCursor = null; });
            }
            else
            {
                Mouse.OverrideCursor = null;
            }
        }
    }
}
