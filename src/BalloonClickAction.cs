/*
 * Enumerates four balloon click action values, numbered explicitly from zero to three.
 */
namespace Dorvoza
{
    public enum BalloonClickAction
    {
        None      = 0,
        Close     = 1,
        ShowMain  = 2,
        ShowMonitor = 3,
    }
}
