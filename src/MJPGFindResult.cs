using System;

namespace Dorvoza
{
    /// <summary>
    /// An MJPEG (HTTP) camera; Location keeps the URI's text as given.
    /// </summary>
    public class MJPGFindResult : FindResult
    {
        public MJPGFindResult(string name, Uri location, string user, string password)
            : base(name, location.OriginalString, user, password)
        {
            CameraType = CameraType.MJPGCamera;
        }

        public override SnapshotCreator GetSnapshotCreator()
        {
            return new MJPGSnapshotCreator();
        }
    }
}
