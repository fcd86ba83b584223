/*
 * Base for creators that fetch one camera thumbnail per session. Subclasses start work in
 * BeginUpdateIcon and stop it in EndUpdateIcon, keeping m_Updating current. They report through
 * the protected Notify methods, which raise IconChanged with the new bitmap, ErrorOccured or
 * SnapshotEnd, each carrying the camera.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;


namespace Dorvoza
{
    public abstract class SnapshotCreator
    {
        public event IconChangedEventHandler IconChanged;
        public delegate void IconChangedEventHandler(Object o, SnapshotEventArgs e);
        protected void NotifyIconChanged(Camera camera, Bitmap new_icon)
        {
            SnapshotEventArgs e = new SnapshotEventArgs(camera, new_icon);
            IconChanged(this, e);
        }

        public event SnapshotEndEventHandler SnapshotEnd;
        public delegate void SnapshotEndEventHandler(Object o, SnapshotEventArgs e);
        protected void NotifySnapshotEnd(Camera camera)
        {
            SnapshotEventArgs e = new SnapshotEventArgs(camera);
            SnapshotEnd(this, e);
        }

        public event ErrorOccuredEventHandler ErrorOccured;
        public delegate void ErrorOccuredEventHandler(Object o, SnapshotEventArgs e);
        protected void NotifyErrorOccured(Camera camera)
        {
            SnapshotEventArgs e = new SnapshotEventArgs(camera);
            ErrorOccured(this, e);
        }

        /// <summary>
        /// Written by subclasses and exposed read-only through IsUpdating.
        /// </summary>
        protected bool m_Updating = false;
        public bool IsUpdating { get { return m_Updating; } }

        public abstract void BeginUpdateIcon(Camera camera);
        public abstract void EndUpdateIcon();

    }
}
