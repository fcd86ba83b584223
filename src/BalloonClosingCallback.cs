/*
 * Declares a callback that takes one string result and returns nothing.
 */
namespace Dorvoza
{
    public delegate void BalloonClosingCallback(string result);
}
