// Stand-in for the BPM server: process definitions, stored by (path, version), and the runtime
// queries that answer from them.
using System;
using System.Collections.Generic;
using System.Linq;
using BPM.Client;

namespace BPMServer
{
    public partial class StandInServer
    {
        /// <summary>
        /// Stored definitions: path, then version. A definition's name is its path.
        /// </summary>
        private readonly Dictionary<string, SortedDictionary<Version, BPMProcess>> _processes =
            new Dictionary<string, SortedDictionary<Version, BPMProcess>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The named definition at the version, or the newest when version is null.
        /// </summary>
        protected BPMProcess FindProcess(string name, Version version)
        {
            SortedDictionary<Version, BPMProcess> versions;
            if (name == null || !_processes.TryGetValue(name, out versions) || versions.Count == 0)
                throw new RefusedException("No process named " + name + " is stored.");
            if (version == null)
                return versions.Values.Last();
            BPMProcess process;
            if (!versions.TryGetValue(version, out process))
                throw new RefusedException("Process " + name + " has no version " + version + ".");
            return process;
        }

        partial void RegisterProcessHandlers()
        {
            Handle(PackageType.SaveObjectDefine, (s, req) =>
            {
                EnumArg<StoreZoneType>(req);
                Str(req);
                string path = Str(req);
                Version version = VersionArg(req);
                bool overwrite = Bool(req);
                BPMProcess process = Item<BPMProcess>(req);
                SortedDictionary<Version, BPMProcess> versions;
                if (!_processes.TryGetValue(path, out versions))
                    _processes[path] = versions = new SortedDictionary<Version, BPMProcess>();
                if (version == null)
                    version = versions.Count == 0 ? new Version(1, 0) : new Version(versions.Keys.Last().Major + 1, 0);
                else if (versions.ContainsKey(version) && !overwrite)
                    throw new RefusedException("Process " + path + " version " + version + " already exists.");
                process.Name = path;
                process.Version = version;
                versions[version] = process;
                Log(req, string.Format("path={0} overwrite={1}: stored version {2} with {3} nodes", path, overwrite, version, process.Nodes.Count));
                return Reply(req, process);
            });
            Handle(PackageType.GetObjectDefine, (s, req) =>
            {
                EnumArg<StoreZoneType>(req);
                string path = Str(req);
                Version version = VersionArg(req);
                BPMProcess process = FindProcess(path, version);
                Log(req, string.Format("path={0} version={1}: gave version {2}", path, version, process.Version));
                return Reply(req, process);
            });
        }
    }
}
