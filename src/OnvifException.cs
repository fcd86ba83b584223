using System;

namespace Dorvoza
{
    /// <summary>
    /// An ONVIF reply that can't be used: a SOAP fault or a missing element; Namespace is the
    /// prefix of the reply's envelope.
    /// </summary>
    public class OnvifException : Exception
    {
        public string Namespace { get; private set; }

        public OnvifException(string ns, string message) : base(message)
        {
            Namespace = ns;
        }
    }
}
