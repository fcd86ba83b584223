/*
 * Declares a handler that takes a sender object and FoundEventArgs.
 */
namespace Dorvoza
{
    public delegate void FoundEventHandler(object o, FoundEventArgs e);
}
