// Stand-in for the BPM server: process definitions, stored by (path, version), and the runtime
// queries that answer from them. It is not an engine: each query reads the named (or newest)
// stored definition, and the Set/Save requests change that stored definition.
using System;
using System.Collections.Generic;
using System.Linq;
using BPM.Client;
using BPM.Client.TaskTrace;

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

        /// <summary>
        /// The definition's start node, or null when it has none.
        /// </summary>
        private static StartNode StartOf(BPMProcess process)
        {
            return process.Nodes.OfType<StartNode>().FirstOrDefault();
        }

        private static string Describe(BPMProcess process)
        {
            return process.Name + " v" + process.Version;
        }

        /// <summary>
        /// The human nodes reachable from the start node along the links, in the order a
        /// breadth-first walk meets them; the start node itself is not among them.
        /// </summary>
        private static List<HumanProcessNode> ReachableHumanNodes(BPMProcess process)
        {
            List<HumanProcessNode> found = new List<HumanProcessNode>();
            StartNode start = StartOf(process);
            if (start == null)
                return found;
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { start.Name };
            Queue<string> queue = new Queue<string>();
            queue.Enqueue(start.Name);
            while (queue.Count != 0)
            {
                string from = queue.Dequeue();
                foreach (Link link in process.Links)
                {
                    if (!string.Equals(link.FromNodeName, from, StringComparison.OrdinalIgnoreCase) || !seen.Add(link.ToNodeName))
                        continue;
                    queue.Enqueue(link.ToNodeName);
                    HumanProcessNode node = process.Nodes.FirstOrDefault(n => string.Equals(n.Name, link.ToNodeName, StringComparison.OrdinalIgnoreCase)) as HumanProcessNode;
                    if (node != null)
                        found.Add(node);
                }
            }
            return found;
        }

        /// <summary>
        /// A trace's view of the definition: its nodes and its links.
        /// </summary>
        private static void TraceItems(BPMProcess process, out NodeItemCollection nodes, out LinkItemCollection links)
        {
            nodes = new NodeItemCollection();
            foreach (ProcessNode node in process.Nodes)
                nodes.Add(new NodeItem { NodeName = node.Name });
            links = new LinkItemCollection();
            foreach (Link link in process.Links)
                links.Add(new LinkItem { FromNodeName = link.FromNodeName, ToNodeName = link.ToNodeName });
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
            Handle(PackageType.Runtime_GetActivityStepNames, (s, req) =>
            {
                string name = Str(req);
                NodePermision permision = EnumArg<NodePermision>(req);
                BPMProcess process = FindProcess(name, VersionArg(req));
                BPMObjectNameCollection names = new BPMObjectNameCollection();
                foreach (HumanProcessNode node in process.Nodes.OfType<HumanProcessNode>())
                    if ((node.Permision & permision) == permision)
                        names.Add(node.Name);
                Log(req, string.Format("{0} permision={1}: gave [{2}]", Describe(process), permision, string.Join(", ", names.ToArray())));
                return Reply(req, names);
            });
            Handle(PackageType.Runtime_GetProcessProperty, (s, req) =>
            {
                BPMProcess process = FindProcess(Str(req), VersionArg(req));
                Log(req, Describe(process) + ": gave its property");
                return Reply(req, process.Property);
            });
            Handle(PackageType.Runtime_SetProcessProperty, (s, req) =>
            {
                BPMProcess process = FindProcess(Str(req), VersionArg(req));
                process.Property = Item<ProcessProperty>(req);
                MessageGroupCollection groups = new MessageGroupCollection();
                req.Read(groups);
                process.MessageGroups = groups;
                process.Events = Item<EventCollection>(req);
                Log(req, string.Format("{0}: set its property, {1} message groups and {2} events", Describe(process), groups.Count, process.Events.Count));
                return Reply(req);
            });
            Handle(PackageType.Runtime_GetProcessGlobalTableIdentitys, (s, req) =>
            {
                string name = Str(req);
                Version version = VersionArg(req);
                bool lastVersion = Bool(req);
                BPMProcess process = FindProcess(name, lastVersion ? null : version);
                Log(req, string.Format("{0} version={1} lastVersion={2}: gave the {3} table identities of v{4}", name, version, lastVersion, process.GlobalTableIdentitys.Count, process.Version));
                return Reply(req, process.GlobalTableIdentitys);
            });
            Handle(PackageType.Runtime_GetMessageGroups, (s, req) =>
            {
                BPMProcess process = FindProcess(Str(req), VersionArg(req));
                Log(req, string.Format("{0}: gave {1} message groups", Describe(process), process.MessageGroups.Count));
                return Reply(req, process.MessageGroups);
            });
            Handle(PackageType.Runtime_GetEvents, (s, req) =>
            {
                BPMProcess process = FindProcess(Str(req), VersionArg(req));
                Log(req, string.Format("{0}: gave {1} events", Describe(process), process.Events.Count));
                return Reply(req, process.Events);
            });
            Handle((PackageType)ProcessCmdType.GetMobileFormSetting, (s, req) =>
            {
                BPMProcess process = FindProcess(Str(req), VersionArg(req));
                Log(req, "GetMobileFormSetting " + Describe(process) + ": gave its mobile form setting");
                return Reply(req, process.MobileFormSetting);
            });
            Handle((PackageType)ProcessCmdType.SaveMobileFormSetting, (s, req) =>
            {
                BPMProcess process = FindProcess(Str(req), VersionArg(req));
                process.MobileFormSetting = Item<MobileFormSetting>(req);
                Log(req, "SaveMobileFormSetting " + Describe(process) + ": stored its mobile form setting");
                return Reply(req);
            });
            Handle(PackageType.Runtime_GetStartNodeName, (s, req) =>
            {
                BPMProcess process = FindProcess(Str(req), VersionArg(req));
                StartNode start = StartOf(process);
                string name = start == null ? string.Empty : start.Name;
                Log(req, Describe(process) + ": gave start node '" + name + "'");
                return Reply(req, name);
            });
            Handle(PackageType.Runtime_GetPostInfo, (s, req) =>
            {
                string name = Str(req);
                string owner = Str(req);
                BPMProcess process = FindProcess(name, VersionArg(req));
                int restartTaskID = Int(req);
                Log(req, string.Format("{0} owner={1} restartTaskID={2}: gave its post info", Describe(process), owner, restartTaskID));
                return Reply(req, new PostInfo());
            });
            Handle(PackageType.Runtime_GetFormDataWithRestartTaskID, (s, req) =>
            {
                string name = Str(req);
                string owner = Str(req);
                BPMProcess process = FindProcess(name, VersionArg(req));
                int restartTaskID = Int(req);
                StartNode start = StartOf(process);
                FlowDataSet data = start == null ? new FlowDataSet() : start.ControlDataSet;
                Log(req, string.Format("{0} owner={1} restartTaskID={2}: gave the start node's data set, {3} tables", Describe(process), owner, restartTaskID, data.Tables.Count));
                return Reply(req, data);
            });
            Handle(PackageType.Runtime_TaskTrace_GetTaskNoStartInfo, (s, req) =>
            {
                BPMProcess process = FindProcess(Str(req), VersionArg(req));
                NodeItemCollection nodes;
                LinkItemCollection links;
                TraceItems(process, out nodes, out links);
                Log(req, string.Format("{0}: gave {1} nodes and {2} links", Describe(process), nodes.Count, links.Count));
                return Reply(req, nodes, links);
            });
            Handle(PackageType.Runtime_KM_GetProcessKMInfo, (s, req) =>
            {
                BPMProcess process = FindProcess(Str(req), VersionArg(req));
                NodeItemCollection nodes;
                LinkItemCollection links;
                TraceItems(process, out nodes, out links);
                string fileid = process.Name + "/" + process.Version;
                Log(req, string.Format("{0}: gave file id {1}, {2} nodes and {3} links", Describe(process), fileid, nodes.Count, links.Count));
                return Reply(req, fileid, nodes, links);
            });
            Handle(PackageType.Runtime_GetForecastSteps, (s, req) =>
            {
                BPMProcess process = FindProcess(Str(req), VersionArg(req));
                string owner = Str(req);
                string xml = Str(req);
                BPMStepCollection steps = new BPMStepCollection();
                foreach (HumanProcessNode node in ReachableHumanNodes(process))
                    steps.Add(new BPMProcStep { NodeName = node.Name, OwnerAccount = owner });
                Log(req, string.Format("{0} owner={1} xml={2} chars: gave steps [{3}]", Describe(process), owner, xml == null ? 0 : xml.Length, string.Join(", ", steps.Select(x => x.NodeName))));
                return Reply(req, steps);
            });
        }
    }
}
