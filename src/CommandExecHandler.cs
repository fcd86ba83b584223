/*
 * Declares a handler that takes a sender object and CommandExecArgs.
 */
namespace Dorvoza
{
    public delegate void CommandExecHandler(object o, CommandExecArgs e);
}
