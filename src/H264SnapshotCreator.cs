/*
 * Takes one thumbnail frame from an H.264 camera through a native library and publishes it.
 * BeginUpdateIcon allocates a small handle block and passes it, with the camera's address, user,
 * password and two callbacks, to the native begin call, then stores the result in m_Updating. The
 * native side reports through SnapshotCB with a decoded frame or through SnapshotErrorCB. Both
 * raise an event and then call EndUpdateIcon, so one frame or one error ends the session.
 * EndUpdateIcon logs the native last error, raises SnapshotEnd, ends the native session and frees
 * the handle.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows;
using System.Runtime.InteropServices;
using System.Text;


namespace Dorvoza
{
    public class H264SnapshotCreator : SnapshotCreator
    {
        /// <summary>
        /// Native callers pass a pixel buffer pointer, the frame's width and height in pixels, and
        /// the measured frame rate.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void SnapshotCallback(IntPtr rgb_data, int width, int height, double fps);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void SnapshotErrorCallback();

        /// <summary>
        /// The delegates live in fields so they stay reachable while native code holds function
        /// pointers made from them.
        /// </summary>
        private SnapshotCallback m_Callback;
        private SnapshotErrorCallback m_ErrorCallback;

        private Camera m_Camera;

        /// <summary>
        /// Unmanaged block that names the native session; IntPtr.Zero means no session is open.
        /// </summary>
        private IntPtr m_hSnapshot = IntPtr.Zero;

        [DllImport("Lorbetia5DLL.dll", EntryPoint = "H264_Snapshot_Begin")]
        private static extern bool H264_Snapshot_Begin(IntPtr handle,
                        [MarshalAs(UnmanagedType.LPTStr)] string Uri,
                        [MarshalAs(UnmanagedType.LPTStr)] string user,
                        [MarshalAs(UnmanagedType.LPTStr)] string passwd,
                        [MarshalAs(UnmanagedType.FunctionPtr)] SnapshotCallback cb,
                        [MarshalAs(UnmanagedType.FunctionPtr)] SnapshotErrorCallback errcb);

        [DllImport("Lorbetia5DLL.dll", EntryPoint = "H264_Snapshot_End")]
        private static extern bool H264_Snapshot_End(IntPtr handle);

        [DllImport("Lorbetia5DLL.dll", EntryPoint = "H264_Snapshot_GetLastError")]
        private static extern bool H264_Snapshot_GetLastError(IntPtr handle, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder buf);

        public override void BeginUpdateIcon(Camera camera)
        {
            m_Camera = camera;

            m_Callback = new SnapshotCallback(SnapshotCB);
            m_ErrorCallback = new SnapshotErrorCallback(SnapshotErrorCB);

            Logging.Log.Debug("H264_Snapshot_Begin - {0}", camera.Name);
            try
            {
                // 64 bytes of COM task memory serve as the native session handle and must go back
                // through FreeCoTaskMem.
                m_hSnapshot = Marshal.AllocCoTaskMem(64);
                m_Updating = H264_Snapshot_Begin(m_hSnapshot, camera.Location.ToString(), camera.User, camera.Password, m_Callback, m_ErrorCallback);
            }
            catch (Exception e)
            {
                Logging.Log.Debug("H264_Snapshot_Begin failed: {0}", e.Message);
                m_Updating = false;
            }
            // A failed Begin keeps no session, so its handle is freed here (the error callback
            // may already have done so).
            if (!m_Updating && m_hSnapshot != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(m_hSnapshot);
                m_hSnapshot = IntPtr.Zero;
            }
        }

        void SnapshotCB(IntPtr rgb_data, int width, int height, double fps)
        {
            Logging.Log.Debug("サムネイル画像作成 {0}x{1} - {2}", width, height, m_Camera.Name);
            Logging.Log.Debug("H264_Snapshot actual frame rate {0}fps", fps.ToString("0.0"));

            // The copy below takes Stride times Height bytes, so the native buffer is read with
            // this 32-bit bitmap's row layout.
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppRgb);

            Rectangle br = new Rectangle(0, 0, width, height);  // ロック領域全体
            BitmapData bd = bitmap.LockBits(br, ImageLockMode.WriteOnly, bitmap.PixelFormat);
            IntPtr bitmapptr = bd.Scan0;

            WindowsUtil.CopyMemory(bitmapptr, rgb_data, (uint)(bd.Stride * bitmap.Height));

            bitmap.UnlockBits(bd);

            // Snapshot is replaced under the camera's own lock, which other code sharing the
            // camera also takes.
            lock (m_Camera.Lock)
            {
                m_Camera.Snapshot = bitmap;
            }

            // Values already set are kept. Width and height are filled only when either is zero,
            // and the frame rate only when it is zero, and the profile text is rebuilt only if
            // something was filled. For example, a fresh camera sending 1920x1080 at 29.97 fps
            // gets 30 from Math.Round and "1920x1080 30fps".
            bool prof_chg = false;
            if (m_Camera.VideoWidth == 0 || m_Camera.VideoHeight == 0)
            {
                prof_chg = true;
                m_Camera.VideoWidth = bitmap.Width;
                m_Camera.VideoHeight = bitmap.Height;
            }

            if (m_Camera.FrameRate == 0)
            {
                prof_chg = true;
                m_Camera.FrameRate = (int)Math.Round(fps);
            }
            if (prof_chg)
            {
                m_Camera.ProfileDescription = String.Format("{0}x{1} {2}fps", m_Camera.VideoWidth, m_Camera.VideoHeight, m_Camera.FrameRate);
            }
            m_Camera.IsAccessible = true;

            Logging.Log.Debug("notify icon changed - {0}", m_Camera.Name);
            NotifyIconChanged(m_Camera, bitmap);

            // Ending here makes a single delivered frame the whole job of a session.
            EndUpdateIcon();
        }

        void SnapshotErrorCB()
        {
            Logging.Log.Debug("H264_Snapshot error occured - {0}", m_Camera.Name);

            Logging.Log.Debug("notify error occured - {0}", m_Camera.Name);
            // ErrorOccured is raised before EndUpdateIcon, so its handlers run before SnapshotEnd
            // handlers.
            NotifyErrorOccured(m_Camera);

            EndUpdateIcon();
        }

        /// <summary>
        /// Can be called again safely, because the handle is cleared before it is freed and a
        /// cleared handle skips all the work.
        /// </summary>
        public override void EndUpdateIcon()
        {
            // The handle is taken and cleared in one step, so of two threads that end the
            // session at once only one gets it.
            IntPtr hSnapshot = Interlocked.Exchange(ref m_hSnapshot, IntPtr.Zero);
            if (hSnapshot != IntPtr.Zero)
            {
                try
                {
                    // The error text is read before End and FreeCoTaskMem release the handle; an
                    // empty result logs nothing.
                    StringBuilder buf = new StringBuilder(255);
                    H264_Snapshot_GetLastError(hSnapshot, buf);
                    if (buf.ToString().Length > 0)
                    {
                        Logging.Log.Error("H264_Snapshot error: {0}", buf.ToString());
                    }
                }
                catch (Exception e)
                { 
                }

                try
                {
                    Logging.Log.Debug("notify snapshot end - {0}", m_Camera.Name);
                    NotifySnapshotEnd(m_Camera);
                    Logging.Log.Debug("H264_Snapshot_End - {0}", m_Camera.Name);
                    m_Updating = false;
                    H264_Snapshot_End(hSnapshot);
                    Marshal.FreeCoTaskMem(hSnapshot);
                    m_Updating = false;
                }
                catch (Exception e)
                {
                    Logging.Log.Error("{0}", e.Message);
                }
            }
        }
    }
}
