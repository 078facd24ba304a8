using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Utilities
{
    public static class GlassHelper
    {
        /// <summary>
        ///     Extends the window frame into client area.
        /// </summary>
        /// <param name="window">The window.</param>
        /// <param name="margin">The margin.</param>
        /// <exception cref="System.InvalidOperationException">The Window must be shown before extending glass.</exception>
        public static void ExtendGlassFrame(Window window, Thickness margin)
        {
            var os = Environment.OSVersion;

            // Version 6 and later, where DWM exists. The Minor >= 0 test is always true.
            if (os.Version.Major >= 6 && os.Version.Minor >= 0)
            {
                // Make sure that desktop composition is enabled; otherwise, glass is invisible
                if (!DwmIsCompositionEnabled())
                {
                    // Returns quietly when composition is off, so callers get no error and no
                    // glass.
                    return;
                }

                // Get the window's handle
                IntPtr hwnd = new WindowInteropHelper(window).Handle;
                // The handle is zero until the window has been shown.
                if (hwnd == IntPtr.Zero)
                {
                    throw new InvalidOperationException(
                        "The Window must be shown before extending glass.");
                }

                // Set the background to transparent
                // from both the WPF and Win32 perspectives
                window.Background = Brushes.Transparent;
                // Both the WPF background and the HWND composition background must be transparent,
                // or the extended frame is painted over.
                HwndSource mainWindowSrc = HwndSource.FromHwnd(hwnd);
                if (mainWindowSrc != null && mainWindowSrc.CompositionTarget != null)
                {
                    mainWindowSrc.CompositionTarget.BackgroundColor = Colors.Transparent;

                    // Extend the frame into the client area
                    MARGINS margins = new MARGINS(margin);

                    DwmExtendFrameIntoClientArea(hwnd, ref margins);
                }
            }
        }

        /// <summary>
        /// With PreserveSig false, a failing HRESULT is thrown as an exception.
        /// </summary>
        [DllImport("dwmapi.dll", PreserveSig = false)]
        private static extern void DwmExtendFrameIntoClientArea(IntPtr hwnd, ref MARGINS margins);

        [DllImport("dwmapi.dll", PreserveSig = false)]
        private static extern bool DwmIsCompositionEnabled();
    }

    /// <summary>
    /// The field order Left, Right, Top, Bottom must match the native MARGINS layout.
    /// </summary>
    internal struct MARGINS
    {
        public MARGINS(Thickness t)
        {
            // Casting to int truncates fractional WPF units. Device-independent units are passed
            // as they are, without DPI scaling.
            Left = (int) t.Left;
            Right = (int) t.Right;
            Top = (int) t.Top;
            Bottom = (int) t.Bottom;
        }

        public int Left;
        public int Right;
        public int Top;
        public int Bottom;
    }
}
