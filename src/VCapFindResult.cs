namespace Dorvoza
{
    /// <summary>
    /// A capture device; Location is its device path.
    /// </summary>
    public class VCapFindResult : FindResult
    {
        public VCapFindResult(string model, string path)
            : base(model, path, "", "")
        {
            CameraType = CameraType.VideoCaptureDevice;
        }

        public override SnapshotCreator GetSnapshotCreator()
        {
            return new VcapSnapshotCreator();
        }
    }
}
