using System;

namespace Dorvoza
{
    /// <summary>
    /// Carries one camera a finder found.
    /// </summary>
    public class FoundEventArgs : EventArgs
    {
        public FindResult Result { get; private set; }

        public FoundEventArgs(FindResult result)
        {
            Result = result;
        }
    }
}
