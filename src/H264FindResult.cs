using System;

namespace Dorvoza
{
    /// <summary>
    /// An H.264 (RTSP) camera; Location keeps the URI's text as given.
    /// </summary>
    public class H264FindResult : FindResult
    {
        public H264FindResult(string name, Uri location, string user, string password)
            : base(name, location.OriginalString, user, password)
        {
            CameraType = CameraType.H264Camera;
        }

        public override SnapshotCreator GetSnapshotCreator()
        {
            return new H264SnapshotCreator();
        }
    }
}
