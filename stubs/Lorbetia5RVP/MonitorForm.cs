// Stand-in for the product's per-camera monitor program Lorbetia5RVP.exe, which Dorvoza's
// MainWindow starts with `<main window handle in hex> "<camera xml path>" [/s] [/r]`. It shows a
// plain window with the camera's name and answers the registered MSG_LORBETIA_* messages; it
// detects and records nothing (so /s and /r change nothing).
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;

namespace Lorbetia5RVP
{
    /// <summary>
    /// The monitor window of one camera.
    /// </summary>
    public class MonitorForm : Form
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegisterWindowMessage(string message);

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        private static readonly int WM_LORBETIA_STARTED = RegisterWindowMessage("MSG_LORBETIA_STARTED");
        private static readonly int WM_LORBETIA_STOPPED = RegisterWindowMessage("MSG_LORBETIA_STOPPED");
        private static readonly int WM_LORBETIA_WAKEUP = RegisterWindowMessage("MSG_LORBETIA_WAKEUP");
        private static readonly int WM_LORBETIA_SHUTDOWN = RegisterWindowMessage("MSG_LORBETIA_SHUTDOWN");

        private readonly IntPtr m_MainWindow;
        private readonly IntPtr m_Pid = (IntPtr)Process.GetCurrentProcess().Id;

        [STAThread]
        public static void Main(string[] args)
        {
            IntPtr main = (IntPtr)Convert.ToInt32(args[0], 16);
            XmlDocument camera = new XmlDocument();
            camera.Load(args[1]);
            Application.EnableVisualStyles();
            Application.Run(new MonitorForm(main, camera.DocumentElement["Name"]?.InnerText ?? ""));
        }

        public MonitorForm(IntPtr mainWindow, string name)
        {
            m_MainWindow = mainWindow;
            Text = name;
            ClientSize = new Size(640, 480);
            Controls.Add(new Label { Text = name, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
        }

        /// <summary>
        /// Once the window is shown, tells the main window this process (wParam) has started.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            PostMessage(m_MainWindow, WM_LORBETIA_STARTED, m_Pid, IntPtr.Zero);
        }

        /// <summary>
        /// On closing, tells the main window this process (wParam) stopped normally (lParam 0).
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            PostMessage(m_MainWindow, WM_LORBETIA_STOPPED, m_Pid, IntPtr.Zero);
            base.OnFormClosed(e);
        }

        /// <summary>
        /// WAKEUP shows the window, SHUTDOWN closes it.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_LORBETIA_WAKEUP)
            {
                Show();
                Activate();
            }
            else if (m.Msg == WM_LORBETIA_SHUTDOWN)
            {
                Close();
            }
            else
            {
                base.WndProc(ref m);
            }
        }
    }
}
