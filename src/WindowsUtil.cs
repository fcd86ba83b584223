using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

namespace Dorvoza
{
    /// <summary>
    /// The user32 and kernel32 calls of the program, and the constants they take.
    /// </summary>
    public static class WindowsUtil
    {
        public const int GWL_STYLE = -16;
        public const int GWL_EXSTYLE = -20;
        /// <summary>WS_EX_APPWINDOW: the window shows on the taskbar.</summary>
        public const int EXSTYLE_TASKBAR = 0x00040000;
        /// <summary>WS_EX_TOOLWINDOW: the window stays off the taskbar.</summary>
        public const int EXSTYLE_NONTASKBAR = 0x00000080;
        public const int SW_SHOWMAXIMIZED = 3;

        [Flags]
        public enum WindowStyles : uint
        {
            WS_MAXIMIZE = 0x01000000,
        }

        private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegisterWindowMessage(string message);

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hWnd, int index);

        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr hWnd, int index, int newLong);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int cmdShow);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out POINT point);

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        public static void SetWindowTopMost(IntPtr hWnd)
        {
            SetWindowPos(hWnd, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE);
        }

        /// <summary>
        /// The pointer's position relative to the window (it is read from the system, so it is
        /// current during a drag too).
        /// </summary>
        public static Point GetCursorPosition(Window window)
        {
            POINT p;
            GetCursorPos(out p);
            return window.PointFromScreen(new Point(p.X, p.Y));
        }

        /// <summary>
        /// Copies length bytes of unmanaged memory (managed, so it runs where kernel32 is not).
        /// </summary>
        public static void CopyMemory(IntPtr dest, IntPtr src, uint length)
        {
            var buffer = new byte[length];
            Marshal.Copy(src, buffer, 0, (int)length);
            Marshal.Copy(buffer, 0, dest, (int)length);
        }

        public static void CopyMemory(IntPtr dest, IntPtr src, int length)
        {
            CopyMemory(dest, src, (uint)length);
        }
    }
}
