using System;
using System.Drawing;

namespace Dorvoza
{
    /// <summary>
    /// What a snapshot creator reports: the camera it worked for (Source) and, for a new icon, the
    /// picture.
    /// </summary>
    public class SnapshotEventArgs : EventArgs
    {
        public object Source { get; private set; }
        public Bitmap Bitmap { get; private set; }

        public SnapshotEventArgs(Camera camera, Bitmap bitmap)
        {
            Source = camera;
            Bitmap = bitmap;
        }

        public SnapshotEventArgs(Camera camera) : this(camera, null)
        {
        }
    }
}
