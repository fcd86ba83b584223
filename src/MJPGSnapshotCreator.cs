/*
 * Takes one thumbnail frame from an MJPEG camera through a native library and publishes it.
 * BeginUpdateIcon allocates a handle block and passes it to the native begin call with the
 * camera's address, credentials and two callbacks, then records the result in m_Updating. A frame
 * arrives in SnapshotCB and a failure in SnapshotErrorCB. Each raises its event and then calls
 * EndUpdateIcon. That method logs the native last error, raises SnapshotEnd, ends the native
 * session and frees the handle once.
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
    public class MJPGSnapshotCreator : SnapshotCreator
    {
        /// <summary>
        /// Native code supplies a pixel buffer, its width and height in pixels, and the measured
        /// frame rate.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void SnapshotCallback(IntPtr rgb_data, int width, int height, double fps);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void SnapshotErrorCallback();

        /// <summary>
        /// Held in fields so the delegates outlive the native function pointers made from them.
        /// </summary>
        private SnapshotCallback m_Callback;
        private SnapshotErrorCallback m_ErrorCallback;

        private Camera m_Camera;

        /// <summary>
        /// IntPtr.Zero marks that no native session is open.
        /// </summary>
        private IntPtr m_hSnapshot = IntPtr.Zero;

        [DllImport("Lorbetia5DLL.dll", EntryPoint = "MJPG_Snapshot_Begin")]
        private static extern bool MJPG_Snapshot_Begin(IntPtr handle,
                        [MarshalAs(UnmanagedType.LPTStr)] string Uri,
                        [MarshalAs(UnmanagedType.LPTStr)] string user,
                        [MarshalAs(UnmanagedType.LPTStr)] string passwd,
                        [MarshalAs(UnmanagedType.FunctionPtr)] SnapshotCallback cb,
                        [MarshalAs(UnmanagedType.FunctionPtr)] SnapshotErrorCallback errcb);

        [DllImport("Lorbetia5DLL.dll", EntryPoint = "MJPG_Snapshot_End")]
        private static extern bool MJPG_Snapshot_End(IntPtr handle);

        [DllImport("Lorbetia5DLL.dll", EntryPoint = "MJPG_Snapshot_GetLastError")]
        private static extern bool MJPG_Snapshot_GetLastError(IntPtr handle, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder buf);

        public override void BeginUpdateIcon(Camera camera)
        {
            m_Camera = camera;

            m_Callback = new SnapshotCallback(SnapshotCB);
            m_ErrorCallback = new SnapshotErrorCallback(SnapshotErrorCB);

            Logging.Log.Debug("MJPG_Snapshot_Begin - {0}", camera.Name);
            try
            {
                // The 64-byte COM task memory block is the session handle and is released with
                // FreeCoTaskMem.
                m_hSnapshot = Marshal.AllocCoTaskMem(64);
                m_Updating = MJPG_Snapshot_Begin(m_hSnapshot, camera.Location.ToString(), camera.User, camera.Password, m_Callback, m_ErrorCallback);
            }
            catch (Exception e)
            {
                Logging.Log.Debug("MJPG_Snapshot_Begin failed: {0}", e.Message);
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
            Logging.Log.Debug("MJPG_Snapshot actual frame rate {0}fps", fps.ToString("0.0"));

            // Stride times Height bytes are copied below, so the native buffer must match this
            // 32-bit layout row for row.
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppRgb);

            Rectangle br = new Rectangle(0, 0, width, height);  // ロック領域全体
            BitmapData bd = bitmap.LockBits(br, ImageLockMode.WriteOnly, bitmap.PixelFormat);
            IntPtr bitmapptr = bd.Scan0;

            WindowsUtil.CopyMemory(bitmapptr, rgb_data, (uint)(bd.Stride * bitmap.Height));

            bitmap.UnlockBits(bd);

            // The camera's lock guards the Snapshot swap against other code using the same lock.
            lock (m_Camera.Lock)
            {
                m_Camera.Snapshot = bitmap;
            }

            // Unlike the H.264 path, every frame overwrites the size, frame rate and profile text.
            // A 640x480 frame at 14.5 fps gives 14, because Math.Round rounds halves to even, and
            // "640x480 14fps".
            m_Camera.VideoWidth = bitmap.Width;
            m_Camera.VideoHeight = bitmap.Height;
            m_Camera.FrameRate = (int)Math.Round(fps);
            m_Camera.ProfileDescription = String.Format("{0}x{1} {2}fps", m_Camera.VideoWidth, m_Camera.VideoHeight, m_Camera.FrameRate);
            m_Camera.IsAccessible = true;

            Logging.Log.Debug("notify icon changed - {0}", m_Camera.Name);
            NotifyIconChanged(m_Camera, bitmap);

            // One frame completes the session.
            EndUpdateIcon();
        }

        void SnapshotErrorCB()
        {
            Logging.Log.Debug("MJPG_Snapshot error occured - {0}", m_Camera.Name);

            Logging.Log.Debug("notify error occured - {0}", m_Camera.Name);
            // Handlers of ErrorOccured run before those of SnapshotEnd.
            NotifyErrorOccured(m_Camera);

            EndUpdateIcon();
        }

        /// <summary>
        /// A second call finds the handle already cleared and does nothing.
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
                    // The last error is fetched while the handle is still valid, ahead of End and
                    // FreeCoTaskMem.
                    StringBuilder buf = new StringBuilder(255);
                    MJPG_Snapshot_GetLastError(hSnapshot, buf);
                    if (buf.ToString().Length > 0)
                    {
                        Logging.Log.Error("MJPG_Snapshot error: {0}", buf.ToString());
                    }
                }
                catch (Exception e)
                {
                }

                try
                {
                    Logging.Log.Debug("notify snapshot end - {0}", m_Camera.Name);
                    NotifySnapshotEnd(m_Camera);
                    Logging.Log.Debug("MJPG_Snapshot_End - {0}", m_Camera.Name);
                    m_Updating = false;
                    MJPG_Snapshot_End(hSnapshot);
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
