/*
 * Enumerates five camera kinds, explicitly numbered, with zero meaning Unknown.
 */
namespace Dorvoza
{
    public enum CameraType
    {
        Unknown             = 0,
        MJPGCamera          = 1,
        H264Camera          = 2,
        OnvifCamera         = 3,
        VideoCaptureDevice  = 4,
    }
}
