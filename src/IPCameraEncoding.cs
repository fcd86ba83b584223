/*
 * Three encoding choices, with ANY as zero, then MJPG and H264.
 */
namespace Dorvoza
{
    public enum IPCameraEncoding
    {
        ANY = 0,
        MJPG = 1,
        H264 = 2,
    }
}
