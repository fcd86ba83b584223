/*
 * Declares a handler that takes a sender object and plain EventArgs.
 */
using System;

namespace Dorvoza
{
    public delegate void BeginFindEventHandler(object o, EventArgs e);
}
