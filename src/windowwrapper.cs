using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Dorvoza
{
    /// <summary>
    /// WindowWrapper for show WinForms in WPF
    /// </summary>
    public class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        /// <summary>
        /// Holds a raw handle with no ownership; the window it names must outlive any dialog shown
        /// with it.
        /// </summary>
        IntPtr _hwnd;

        public WindowWrapper(IntPtr handle)
        {
            _hwnd = handle;
        }

        /// <summary>
        /// Constructor takes the WPF Window.
        /// </summary>
        public WindowWrapper(Window window)
        {
            // Returns zero if the window has not been shown yet, since no native handle exists
            // before that.
            _hwnd = (new WindowInteropHelper(window)).Handle;
        }

        public IntPtr Handle
        {
            get { return _hwnd; }
        }
    }

}
