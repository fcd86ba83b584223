/*
 * Holds one integer capability key, CAMERA_COUNT, with value zero.
 */
namespace Dorvoza
{
    public enum IntCaps
    {
        CAMERA_COUNT = 0,
    }
}
