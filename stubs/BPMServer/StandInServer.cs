// Stand-in for the BPM server: connection handling and dispatch. Each area of requests
// (process definitions, organisation, tasks, security and settings) registers its handlers from
// its own file of this partial class.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BPM.Client;

namespace BPMServer
{
    /// <summary>
    /// A request the stand-in refuses; the client gets the message back.
    /// </summary>
    public class RefusedException : Exception
    {
        public RefusedException(string message) : base(message) { }
    }

    /// <summary>
    /// One client connection: who logged in on it.
    /// </summary>
    public class Session
    {
        public string Account;
    }

    public delegate Package RequestHandler(Session session, Package request);

    public partial class StandInServer
    {
        private readonly TextWriter _log;
        private readonly object _lock = new object();
        private readonly Dictionary<PackageType, RequestHandler> _handlers = new Dictionary<PackageType, RequestHandler>();
        private TcpListener _listener;

        public StandInServer(TextWriter log)
        {
            _log = log ?? TextWriter.Null;
            Handle(PackageType.Login, (s, req) =>
            {
                s.Account = Str(req);
                Log(req, "logged in as " + s.Account);
                return Reply(req, s.Account);
            });
            RegisterProcessHandlers();
            RegisterOrgHandlers();
            RegisterTaskHandlers();
            RegisterSecurityHandlers();
        }

        partial void RegisterProcessHandlers();
        partial void RegisterOrgHandlers();
        partial void RegisterTaskHandlers();
        partial void RegisterSecurityHandlers();

        protected void Handle(PackageType type, RequestHandler handler)
        {
            _handlers[type] = handler;
        }

        /// <summary>
        /// Listens on 127.0.0.1 at the port (0: any free port) and answers on a thread per
        /// connection. Returns the port.
        /// </summary>
        public int Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Thread accept = new Thread(AcceptLoop);
            accept.IsBackground = true;
            accept.Start();
            return ((IPEndPoint)_listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            _listener.Stop();
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                Thread serve = new Thread(() => Serve(client));
                serve.IsBackground = true;
                serve.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            Session session = new Session();
            client.NoDelay = true;
            using (client)
            {
                Stream stream = client.GetStream();
                while (true)
                {
                    byte[] lengthBytes = ReadExactly(stream, 4);
                    if (lengthBytes == null)
                        return;
                    byte[] body = ReadExactly(stream, BitConverter.ToInt32(lengthBytes, 0));
                    if (body == null)
                        return;
                    Package reply = Answer(session, new Package(new MemoryStream(body)));
                    MemoryStream ms = new MemoryStream();
                    ms.Write(new byte[4], 0, 4);
                    reply.Save(ms);
                    byte[] bytes = ms.ToArray();
                    BitConverter.GetBytes(bytes.Length - 4).CopyTo(bytes, 0);
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Flush();
                }
            }
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n;
                try { n = stream.Read(buffer, read, count - read); }
                catch (IOException) { return null; }
                if (n <= 0)
                    return null;
                read += n;
            }
            return buffer;
        }

        /// <summary>
        /// Runs the request's handler under the store's lock. A refused request, one with no
        /// handler, or one whose handler fails gets an error package holding the message; the
        /// stand-in goes on serving.
        /// </summary>
        public Package Answer(Session session, Package request)
        {
            lock (_lock)
            {
                try
                {
                    RequestHandler handler;
                    if (!_handlers.TryGetValue(request.Type, out handler))
                        throw new RefusedException("The stand-in has no handler for " + request.Type + ".");
                    return handler(session, request);
                }
                catch (Exception e)
                {
                    Log(request, "refused: " + e.Message);
                    Package error = new Package(request.Type, e.Message);
                    error.Flag = PackageFlag.Error;
                    return error;
                }
            }
        }

        #region helpers for the handlers

        /// <summary>
        /// Prints the request's line: its type, then what it asked and what it changed.
        /// </summary>
        protected void Log(Package request, string what)
        {
            _log.WriteLine("{0}: {1}", request.Type, what);
        }

        /// <summary>
        /// A reply of the request's type, written like a request: items as such, other values as
        /// segments of their own.
        /// </summary>
        protected static Package Reply(Package request, params object[] args)
        {
            return new Package(request.Type, args ?? new object[] { null });
        }

        /// <summary>
        /// Reads the next argument segment's value.
        /// </summary>
        protected static string Str(Package req)
        {
            string s = null;
            req.ReadSegment().Read(ref s);
            return s;
        }

        protected static int Int(Package req)
        {
            int i = 0;
            req.ReadSegment().Read(ref i);
            return i;
        }

        protected static bool Bool(Package req)
        {
            bool b = false;
            req.ReadSegment().Read(ref b);
            return b;
        }

        protected static Guid GuidArg(Package req)
        {
            Guid g = Guid.Empty;
            req.ReadSegment().Read(ref g);
            return g;
        }

        protected static Version VersionArg(Package req)
        {
            Version v;
            req.ReadSegment().Read(out v);
            return v;
        }

        protected static T EnumArg<T>(Package req) where T : struct
        {
            T e = default(T);
            req.ReadSegment().Read(ref e);
            return e;
        }

        protected static int[] IntsArg(Package req)
        {
            int[] a = null;
            req.ReadSegment().Read(ref a);
            return a ?? new int[0];
        }

        protected static T Item<T>(Package req) where T : BPM.IPackableItem, new()
        {
            T item = new T();
            req.Read(item);
            return item;
        }

        protected static BPMObjectNameCollection Names(Package req)
        {
            BPMObjectNameCollection names = new BPMObjectNameCollection();
            req.Read(names);
            return names;
        }

        #endregion
    }
}
