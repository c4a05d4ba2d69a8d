// Stand-in for the BPM server, which is a workflow engine that can't be had here. It is not an
// engine: it keeps what requests store in memory and answers each request from that store or from
// the request itself, so that the client library can be run and tested.
using System;
using System.Threading;

namespace BPMServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 0;
            StandInServer server = new StandInServer(Console.Out);
            Console.WriteLine("BPM stand-in server listening on 127.0.0.1 port " + server.Start(port));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
