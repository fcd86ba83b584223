/*
 * Declares a handler that takes a sender object and ProgressEventArgs.
 */
namespace Dorvoza
{
    public delegate void ProgressEventHandler(object o, ProgressEventArgs e);
}
