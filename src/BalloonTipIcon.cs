/*
 * Enumerates four balloon tip icon values, numbered explicitly from zero to three.
 */
namespace Dorvoza
{
    public enum BalloonTipIcon
    {
        System = 0,
        Hint = 1,
        Info = 2,
        Alert = 3,
    }
}
