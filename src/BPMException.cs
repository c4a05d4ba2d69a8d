using System;

namespace BPM.Client
{
    /// <summary>
    /// A request that the server refused; the message is the server's.
    /// </summary>
    public class BPMException : Exception
    {
        public BPMException(string message)
            : base(message)
        {
        }
    }
}
