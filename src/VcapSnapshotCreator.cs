/*
 * Captures one thumbnail frame from a local capture source through a native library.
 * BeginUpdateIcon passes the camera's location string and its VideoWidth and VideoHeight to the
 * native begin call, along with a handle block and two callbacks. A frame arrives in SnapshotCB
 * and a failure in SnapshotErrorCB. Both raise their event and then call EndUpdateIcon, which logs
 * the native last error, raises SnapshotEnd, ends the native session and frees the handle.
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
    public class VcapSnapshotCreator : SnapshotCreator
    {
        /// <summary>
        /// The native side passes a pixel buffer, its width and height in pixels, and a frame rate.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void SnapshotCallback(IntPtr rgb_data, int width, int height, double fps);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void SnapshotErrorCallback();

        /// <summary>
        /// The fields keep the delegates alive while native code holds pointers to them.
        /// </summary>
        private SnapshotCallback m_Callback;
        private SnapshotErrorCallback m_ErrorCallback;

        private Camera m_Camera;

        /// <summary>
        /// Zero means no native session; EndUpdateIcon clears it atomically.
        /// </summary>
        private IntPtr m_hSnapshot = IntPtr.Zero;

        [DllImport("Lorbetia5DLL.dll", EntryPoint = "VCap_Snapshot_Begin")]
        private static extern bool VCap_Snapshot_Begin(IntPtr handle,
                [MarshalAs(UnmanagedType.LPTStr)] string path,
                [MarshalAs(UnmanagedType.I4)] int width,
                [MarshalAs(UnmanagedType.I4)] int height,
                [MarshalAs(UnmanagedType.FunctionPtr)] SnapshotCallback cb,
                [MarshalAs(UnmanagedType.FunctionPtr)] SnapshotErrorCallback errcb);

        [DllImport("Lorbetia5DLL.dll", EntryPoint = "VCap_Snapshot_End")]
        private static extern bool VCap_Snapshot_End(IntPtr handle);

        [DllImport("Lorbetia5DLL.dll", EntryPoint = "VCap_Snapshot_GetLastError")]
        private static extern bool VCap_Snapshot_GetLastError(IntPtr handle, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder buf);

        public override void BeginUpdateIcon(Camera camera)
        {
            m_Camera = camera;

            m_Callback = new SnapshotCallback(SnapshotCB);
            m_ErrorCallback = new SnapshotErrorCallback(SnapshotErrorCB);

            // The requested size comes from the camera's stored width and height, which may still
            // be zero before the first frame.
            Logging.Log.Debug("VCap_Snapshot_Begin - {0} ({1}x{2})", camera.Name, camera.VideoWidth, camera.VideoHeight);
            try
            {
                // A 64-byte COM task memory block acts as the native handle and is released with
                // FreeCoTaskMem.
                m_hSnapshot = Marshal.AllocCoTaskMem(64);
                m_Updating = VCap_Snapshot_Begin(m_hSnapshot, camera.Location, camera.VideoWidth, camera.VideoHeight, m_Callback, m_ErrorCallback);
            }
            catch (Exception e)
            {
                Logging.Log.Debug("VCap_Snapshot_Begin failed: {0}", e.Message);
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
            Logging.Log.Debug("VCap_Snapshot actual frame rate {0}fps", fps.ToString("0.0"));

            // The copy takes Stride times Height bytes, so the source rows must share this 32-bit
            // bitmap's layout.
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppRgb);

            Rectangle br = new Rectangle(0, 0, width, height);  // ロック領域全体
            BitmapData bd = bitmap.LockBits(br, ImageLockMode.WriteOnly, bitmap.PixelFormat);
            IntPtr bitmapptr = bd.Scan0;

            WindowsUtil.CopyMemory(bitmapptr, rgb_data, (uint)(bd.Stride * bitmap.Height));

            bitmap.UnlockBits(bd);

            // The snapshot swap uses the camera's own lock, which other users of the camera also
            // take.
            lock (m_Camera.Lock)
            {
                m_Camera.Snapshot = bitmap;
            }

            // The frame's size is stored only while none is known, so a size set before capture is
            // kept. The frame rate and profile text are not touched on this path.
            if (m_Camera.VideoWidth == 0 || m_Camera.VideoHeight == 0)
            {
                m_Camera.VideoWidth = bitmap.Width;
                m_Camera.VideoHeight = bitmap.Height;
            }

            m_Camera.IsAccessible = true;

            Logging.Log.Debug("notify icon changed - {0}", m_Camera.Name);
            NotifyIconChanged(m_Camera, bitmap);

            // A single frame finishes the session.
            EndUpdateIcon();
        }

        void SnapshotErrorCB()
        {
            Logging.Log.Debug("VCap_Snapshot error occured - {0}", m_Camera.Name);

            Logging.Log.Debug("notify error occured - {0}", m_Camera.Name);
            // ErrorOccured fires before SnapshotEnd.
            NotifyErrorOccured(m_Camera);

            EndUpdateIcon();
        }

        /// <summary>
        /// Repeated calls are harmless because the handle is cleared before it is freed.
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
                    StringBuilder buf = new StringBuilder(255);
                    // The last error must be read before End and FreeCoTaskMem release the handle;
                    // an empty string logs nothing.
                    VCap_Snapshot_GetLastError(hSnapshot, buf);
                    if (buf.ToString().Length > 0)
                    {
                        Logging.Log.Error("VCap_Snapshot error: {0}", buf.ToString());
                    }
                }
                catch (Exception e)
                {
                }

                try
                {
                    Logging.Log.Debug("notify snapshot end - {0}", m_Camera.Name);
                    NotifySnapshotEnd(m_Camera);
                    Logging.Log.Debug("VCap_Snapshot_End - {0}", m_Camera.Name);
                    m_Updating = false;
                    VCap_Snapshot_End(hSnapshot);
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
