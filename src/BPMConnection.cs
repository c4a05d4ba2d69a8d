using System.IO;
using System.Net.Sockets;

namespace BPM.Client
{
    /// <summary>
    /// A TCP connection to a BPM server. Each request is one package sent and one reply received.
    /// </summary>
    public class BPMConnection
    {
        private TcpClient _client;
        private Stream _stream;
        private string _server;

        public string Server
        {
            get { return _server; }
        }

        internal Stream Stream
        {
            get
            {
                if (_stream == null)
                    throw new IOException("The connection is not open.");
                return _stream;
            }
        }

        /// <summary>
        /// Connects and logs in as the account; a refused login throws with the server's message.
        /// </summary>
        public void Open(string server, int port, string account)
        {
            _client = new TcpClient(server, port);
            _client.NoDelay = true;
            _stream = _client.GetStream();
            _server = server;
            Package pkg = new Package(PackageType.Login, account);
            pkg.Send(this);
            Package.Receive(this);
        }

        public void Close()
        {
            if (_client != null)
                _client.Close();
            _client = null;
            _stream = null;
        }

        public OU CreateOrg(string providerPrefix, OU ou)
        {
            Package pkg = new Package(PackageType.CreateOrg, providerPrefix, ou);
            pkg.Send(this);
            OU created = new OU();
            Package.Receive(this).Read(created);
            return created;
        }

        /// <summary>
        /// Stores obj under path and version; the server fills refObj with what it stored.
        /// </summary>
        public void SaveObjectDefine(StoreZoneType zone, string serverName, string path, System.Version version, bool overwrite, BPMObject obj, BPMObject refObj)
        {
            Package pkg = new Package(PackageType.SaveObjectDefine, zone, serverName, path, version, overwrite, obj);
            pkg.Send(this);
            Package.Receive(this).Read(refObj);
        }

        /// <summary>
        /// Stores obj under path as the version after the newest.
        /// </summary>
        public void SaveObjectDefine(StoreZoneType zone, string path, bool overwrite, BPMObject obj, BPMObject refObj)
        {
            SaveObjectDefine(zone, null, path, null, overwrite, obj, refObj);
        }

        /// <summary>
        /// The stored definition at path and version (the newest when version is null).
        /// </summary>
        public Package GetObjectDefine(StoreZoneType zone, string path, System.Version version)
        {
            Package pkg = new Package(PackageType.GetObjectDefine, zone, path, version);
            pkg.Send(this);
            return Package.Receive(this);
        }
    }
}
