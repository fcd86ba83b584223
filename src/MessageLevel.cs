/*
 * Three message levels numbered zero to two: Hint, Info and Alert.
 */
namespace Dorvoza
{
    public enum MessageLevel
    {
        Hint = 0,
        Info = 1,
        Alert = 2,
    }
}
