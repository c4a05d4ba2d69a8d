using System;
using BPM.Client;
using BPMServer;

namespace BPM.Client.Tests
{
    /// <summary>
    /// Starts the stand-in BPM server in-process on a free loopback port, once for all tests,
    /// and opens connections to it.
    /// </summary>
    public static class StandIn
    {
        private static readonly Lazy<int> _port = new Lazy<int>(() => new StandInServer(Console.Out).Start(0));

        public static BPMConnection Connect(string account)
        {
            BPMConnection cn = new BPMConnection();
            cn.Open("127.0.0.1", _port.Value, account);
            return cn;
        }

        /// <summary>
        /// A name no other test uses, so that tests sharing the server's store don't meet.
        /// </summary>
        public static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }
    }
}
