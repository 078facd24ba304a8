/*
 * Helpers for window templates: finding the Window a template element belongs to and getting a
 * window's native handle.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace SharedElements.Styles
{
    static class LocalExtensions
    {
        public static void ForWindowFromTemplate(this object templateFrameworkElement, Action<Window> action)
        {
             // Throws if the argument is not a FrameworkElement; the action is skipped when the
             // templated parent is not a Window.
             var window = ((FrameworkElement)templateFrameworkElement).TemplatedParent as Window;
            if (window != null) action(window);
        }

        public static IntPtr GetWindowHandle(this Window window)
        {
            var helper = new WindowInteropHelper(window);
            return helper.Handle;
        }


    }
}
