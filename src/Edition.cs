/*
 * Seven edition values numbered zero to six, from Free through OEM3.
 */
namespace Dorvoza
{
    public enum Edition
    {
        Free = 0,
        Lite = 1,
        Pro = 2,
        Upgrade = 3,
        OEM1 = 4,
        OEM2 = 5,
        OEM3 = 6,
    }
}
