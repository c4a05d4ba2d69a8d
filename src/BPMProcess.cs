/*
 * Holds a process definition and moves it to and from a binary Package for files, streams or a
 * server connection. The definition covers the name, version, active flag, nodes, links,
 * properties, message groups, events, table identities and mobile form settings. Write and Read
 * follow one layout: a versioned header segment of scalars and presence flags, then the
 * collections. Read uses those flags and the segment version to accept packages that lack later
 * parts. Collection-valued properties create empty instances on first access. The static methods
 * each send one request package on the connection and read the result from the reply.
 */
using System;
using System.Data;
using System.IO;
using System.Web;
using BPM;
using BPM.Client.Notify;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Json = BPM.Json;

namespace BPM.Client
{
    /// <summary>
    /// 流程对象
    /// </summary>
    [DataContractAttribute]
    public class BPMProcess : BPMObject
    {
        private string _name = null;
        private Guid _moduleVersionId = Guid.Empty;
        /// <summary>
        /// Created lazily by the Property getter, so Write and Read can use Property without a null
        /// check.
        /// </summary>
        private ProcessProperty _property = null;
        private MobileFormSetting _mobileFormSetting = null;
        /// <summary>
        /// Filled only during Read, from the package's legacy table name list. Write replaces it
        /// with an empty list each time.
        /// </summary>
        private BPMObjectNameCollection _globalTableNameList = null;
        private TableIdentityCollection _globalTableIdentitys = null;
        /// <summary>
        /// The lazy getters of this and the following collection fields allocate on first access,
        /// so after any read of the property it is never null.
        /// </summary>
        private NodeCollection _nodes = null;
        private LinkCollection _links = null;
        private MessageGroupCollection _messageGroups = null;
        private EventCollection _events = null;

        #region Version

        /// <summary>
        /// New processes start at version 1.0 and active until Load or a server save overwrites
        /// these values.
        /// </summary>
        private Version _version = new Version(1, 0);
        private bool _active = true;

        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        public BPMProcess()
        {
        }

        #region Attribute

        /// <summary>
        /// 流程名字
        /// </summary>
        [DataMemberAttribute]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// 版本号
        /// </summary>
        [DataMemberAttribute]
        [JsonConverter(typeof(Json.Converters.YZVersionConverter))]
        public Version Version
        {
            get { return _version; }
            set { _version = value; }
        }


        /// <summary>
        /// 是否激活
        /// </summary>
        [DataMemberAttribute]
        public bool Active
        {
            get { return _active; }
            set { _active = value; }
        }

        #endregion

        #region Node Member

        /// <summary>
        /// 节点集合
        /// </summary>
        [DataMemberAttribute]
        public NodeCollection Nodes
        {
            get
            {
                // Create-on-read means callers can add nodes directly to Nodes without first
                // assigning a collection.
                if (_nodes == null)
                    _nodes = new NodeCollection();
                return _nodes;
            }
            set
            {
                _nodes = value;
            }
        }

        /// <summary>
        /// 环节集合
        /// </summary>
        [DataMemberAttribute]
        public LinkCollection Links
        {
            get
            {
                if (_links == null)
                    _links = new LinkCollection();
                return _links;
            }
            set
            {
                _links = value;
            }
        }

        #endregion

        /// <summary>
        /// 流程属性
        /// </summary>
        [DataMemberAttribute]
        public ProcessProperty Property
        {
            get
            {
                if (_property == null)
                    _property = new ProcessProperty();
                return _property;
            }
            set
            {
                _property = value;
            }
        }
        [DataMemberAttribute]
        public MobileFormSetting MobileFormSetting
        {
            get
            {
                // Read only fills this when the header segment version is at least 1. For older
                // packages it stays a fresh empty setting once accessed.
                if (_mobileFormSetting == null)
                    _mobileFormSetting = new MobileFormSetting();
                return _mobileFormSetting;
            }
            set
            {
                _mobileFormSetting = value;
            }
        }
        /// <summary>
        /// 消息组
        /// </summary>
        [DataMemberAttribute]
        public MessageGroupCollection MessageGroups
        {
            get
            {
                if (_messageGroups == null)
                    _messageGroups = new MessageGroupCollection();
                return _messageGroups;
            }
            set { _messageGroups = value; }
        }

        /// <summary>
        /// 事件集合
        /// </summary>
        [DataMemberAttribute]
        public EventCollection Events
        {
            get
            {
                if (_events == null)
                    _events = new EventCollection();
                return _events;
            }
            set
            {
                _events = value;
            }
        }

        [DataMemberAttribute]
        public TableIdentityCollection GlobalTableIdentitys
        {
            get
            {
                if (_globalTableIdentitys == null)
                    _globalTableIdentitys = new TableIdentityCollection();
                return _globalTableIdentitys;
            }
            set
            {
                _globalTableIdentitys = value;
            }
        }

        public Guid ModuleVersionId
        {
            get { return _moduleVersionId; }
            set { _moduleVersionId = value; }
        }

        public override void Write(Package pkg)
        {
            // Segment version 1 tells Read that a MobileFormSetting follows the table identities.
            pkg.BeginSegment(1);
            pkg.Write(_name);
            pkg.Write(_moduleVersionId);
            // A zero stands in the codeid slot so the header keeps the field count Read expects.
            pkg.Write(0);//codeid
            // The three flags are always written as true because all three collections are always
            // written below. Read uses them to skip collections that older packages do not
            // contain.
            pkg.Write(true);//messageGroups
            pkg.Write(true);//events
            pkg.Write(true);//globalTableIdentitys
            pkg.Write(_version);
            pkg.Write(_active);
            pkg.EndSegment();
            // Packages flagged Public leave out nodes and links, and Read checks the same flag to
            // skip them. Writer and reader must therefore agree on the package flag.
            if (pkg.Flag != PackageFlag.Public)
            {
                pkg.Write(Nodes);
                pkg.Write(Links);
            }

            // A new empty name list is written each time, so table identities travel only through
            // GlobalTableIdentitys.
            _globalTableNameList = new BPMObjectNameCollection();

            pkg.Write(_globalTableNameList);
            // These properties are read through their lazy getters, so an untouched collection is
            // written as an empty one rather than null.
            pkg.Write(Property);
            pkg.Write(MessageGroups);
            pkg.Write(Events);
            pkg.Write(GlobalTableIdentitys);
            pkg.Write(MobileFormSetting);
        }

        public override void Read(Package pkg)
        {
            bool hasMessageGroup = false;
            bool hasEvent = false;
            bool hasTableIdentity = false;
            int codeId = 0;
            // Fields are read in exactly the order Write emitted them. codeId is read only to
            // advance past its slot.
            Segment seg = pkg.ReadSegment();
            seg.Read(ref _name);
            seg.Read(ref _moduleVersionId);
            seg.Read(ref codeId);
            seg.Read(ref hasMessageGroup);
            seg.Read(ref hasEvent);
            seg.Read(ref hasTableIdentity);
            seg.Read(out _version);
            seg.Read(ref _active);
            if (pkg.Flag != PackageFlag.Public)
            {
                pkg.Read(Nodes);
                pkg.Read(Links);
            }
            // The legacy name list is always present in the stream, even when it is empty.
            _globalTableNameList = new BPMObjectNameCollection();
            pkg.Read(_globalTableNameList);
            pkg.Read(Property);
            if (hasMessageGroup)
                pkg.Read(MessageGroups);
            if (hasEvent)
                pkg.Read(Events);
            // Packages without the identity flag have only the legacy name list. Each name becomes
            // an identity under the "Default" data source, so the names "A" and "B" give
            // ("Default", "A") and ("Default", "B").
            if (hasTableIdentity)
                pkg.Read(GlobalTableIdentitys);
            else
                foreach (string objectName in _globalTableNameList)
                    this.GlobalTableIdentitys.Add("Default", objectName);
            // Version-0 headers carry no mobile form settings, so reading stops after the table
            // identities.
            if (seg.Version >= 1)
                pkg.Read(MobileFormSetting);
        }

        public void Save(string fileName, bool overwrite)
        {
            // Wraps this object in a definition package, whose Write produces the bytes that Load
            // later hands to Read.
            Package pkg = new Package(PackageType.Define, this);
            pkg.Save(fileName, overwrite);
        }

        public void Save(Stream stream)
        {
            Package pkg = new Package(PackageType.Define, this);
            pkg.Save(stream);
        }
        public void Save(BPMConnection cn, string path, Version version, bool overwrite)
        {
            // Receives the name and version that the server actually stored, for example a version
            // it assigned, which are then copied onto this instance.
            BPMProcess refObject = new BPMProcess();
            cn.SaveObjectDefine(StoreZoneType.Process, null, path, version, overwrite, this, refObject);
            //将加载项目目录时加载的对象与数据错库中保持一致
            this.Name = refObject.Name;
            this.Version = refObject.Version;
        }

        public void SaveAsNewVersion(BPMConnection cn, string path, bool overwrite)
        {
            BPMProcess refObject = new BPMProcess();
            // This overload passes no version, and the stored version is taken from refObject
            // afterwards.
            cn.SaveObjectDefine(StoreZoneType.Process, path, overwrite, this, refObject);

            //将加载项目目录时加载的对象与数据错库中保持一致
            this.Name = refObject.Name;
            this.Version = refObject.Version;
        }

        public void Load(string fileName)
        {
            // Read fills the existing fields of this instance rather than returning a new object.
            Package pkg = new Package(fileName);
            Read(pkg);
        }

        public void Load(Stream stream)
        {
            Package pkg = new Package(stream);
            Read(pkg);
        }

        public void Load(BPMConnection cn, string path, Version version)
        {
            // The server returns the stored definition as a package, which Read parses in the same
            // layout Write produced.
            Package pkg = cn.GetObjectDefine(StoreZoneType.Process, path, version);

            Read(pkg);
        }

        /// <summary>
        /// 根据流程名称获取该流程所有活动步骤名数组
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="processName"></param>
        /// <param name="version"></param>
        /// <param name="requiredPermision"></param>
        /// <returns></returns>
        public static BPMObjectNameCollection GetRuntimeActivityStepNames(BPMConnection cn, string processName, Version version, NodePermision requiredPermision)
        {
            // Each runtime query follows the same pattern: send one request, then block on Receive
            // for the matching reply on the same connection. Two queries therefore must not
            // interleave on one connection.
            Package reqPkg = new Package(PackageType.Runtime_GetActivityStepNames, processName, requiredPermision, version);
            reqPkg.Send(cn);
            Package resPkg = Package.Receive(cn);
            // The result is read into a fresh collection, so an empty reply gives an empty
            // collection rather than null.
            BPMObjectNameCollection names = new BPMObjectNameCollection();
            resPkg.Read(names);
            return names;
        }

        public static ProcessProperty GetProcessProperty(BPMConnection cn, string processName, Version version)
        {
            Package reqPkg = new Package(PackageType.Runtime_GetProcessProperty, processName, version);
            reqPkg.Send(cn);
            Package resPkg = Package.Receive(cn);
            ProcessProperty pp = new ProcessProperty();
            resPkg.Read(pp);
            return pp;
        }

        /// <summary>
        /// 获取流程中的全局表格标识数组
        /// </summary>
        public static TableIdentityCollection GetProcessGlobalTableIdentitys(BPMConnection cn, string processName)
        {
            // Passing a null version with true asks the server for the identities of the latest
            // version of the process.
            return GetProcessGlobalTableIdentitys(cn, processName, null, true);
        }

        /// <summary>
        /// 获取流程中的全局表格标识数组
        /// </summary>
        public static TableIdentityCollection GetProcessGlobalTableIdentitys(BPMConnection cn, string processName, Version version)
        {
            // An explicit version is sent with false, so the given version is used rather than the
            // latest.
            return GetProcessGlobalTableIdentitys(cn, processName, version, false);
        }

        /// <summary>
        /// 获取流程中的全局表格标识数组
        /// </summary>
        protected static TableIdentityCollection GetProcessGlobalTableIdentitys(BPMConnection cn, string processName, Version version, bool getLastVersionProcess)
        {
            // Arguments are packed positionally. Name, version and the latest-version flag must
            // stay in the order the server reads them.
            Package reqPkg = new Package(PackageType.Runtime_GetProcessGlobalTableIdentitys, processName, version, getLastVersionProcess);
            reqPkg.Send(cn);
            Package resPkg = Package.Receive(cn);
            TableIdentityCollection tableIdentitys = new TableIdentityCollection();
            resPkg.Read(tableIdentitys);
            return tableIdentitys;
        }

        public static MessageGroupCollection GetMessageGroups(BPMConnection cn, string processName, Version version)
        {
            Package reqPkg = new Package(PackageType.Runtime_GetMessageGroups, processName, version);
            reqPkg.Send(cn);
            Package resPkg = Package.Receive(cn);
            MessageGroupCollection messageGroups = new MessageGroupCollection();
            resPkg.Read(messageGroups);
            return messageGroups;
        }

        public static MobileFormSetting GetMobileFormSetting(BPMConnection cn, string processName, Version version)
        {
            // The command code comes from ProcessCmdType and is cast to PackageType to build the
            // request.
            Package reqPkg = new Package((PackageType)ProcessCmdType.GetMobileFormSetting, processName, version);
            reqPkg.Send(cn);
            Package resPkg = Package.Receive(cn);
            MobileFormSetting mfs = new MobileFormSetting();
            resPkg.Read(mfs);
            return mfs;
        }

        public static EventCollection GetEvents(BPMConnection cn, string processName, Version version)
        {
            Package reqPkg = new Package(PackageType.Runtime_GetEvents, processName, version);
            reqPkg.Send(cn);
            Package resPkg = Package.Receive(cn);
            EventCollection events = new EventCollection();
            resPkg.Read(events);
            return events;
        }

        /// <summary>
        /// 设置流程属性
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="processName"></param>
        /// <param name="property"></param>
        /// <param name="messageGroups"></param>
        public static void SetProcessProperty(BPMConnection cn, string processName, Version version, ProcessProperty property, MessageGroupCollection messageGroups, EventCollection events)
        {
            // The property, message groups and events travel in one request. The reply is received
            // only to wait for completion, and its content is ignored.
            Package req = new Package(PackageType.Runtime_SetProcessProperty, processName, version, property, messageGroups, events);
            req.Send(cn);
            Package.Receive(cn);
        }

        /// <summary>
        /// 发送MobileFormSetting
        /// </summary>
        public static void SaveMobileFormSetting(BPMConnection cn, string processName, Version version, MobileFormSetting mobileFormSetting)
        {
            // The reply is awaited but not read. Any result beyond completion is not surfaced to
            // the caller.
            Package req = new Package((PackageType)ProcessCmdType.SaveMobileFormSetting, processName, version, mobileFormSetting);
            req.Send(cn);
            Package.Receive(cn);
        }

        public static PostInfo GetPostInfo(BPMConnection cn, string processName, Version version, string ownerMemberFullName, int restartTaskID)
        {
            // The owner comes before the version here, unlike most other requests, and the server
            // reads them in this order.
            Package pkg = new Package(PackageType.Runtime_GetPostInfo, processName, ownerMemberFullName, version, restartTaskID);
            pkg.Send(cn);
            Package outPkg = Package.Receive(cn);
            PostInfo pi = new PostInfo();
            outPkg.Read(pi);
            return pi;
        }

        public static PostInfo GetPostInfo(BPMConnection cn, string processName, Version version, string ownerMemberFullName)
        {
            // A restartTaskID of -1 is passed when no task is being restarted.
            return GetPostInfo(cn, processName, version, ownerMemberFullName, -1);
        }

        public static ProcessInfo GetProcessInfo(BPMConnection cn, int stepid)
        {
            Package pkg = new Package(PackageType.Runtime_GetProcessInfo, stepid);
            pkg.Send(cn);
            Package outPkg = Package.Receive(cn);
            ProcessInfo pi = new ProcessInfo();
            outPkg.Read(pi);
            return pi;
        }

        //根据task获取表单模板
        public static string GetTaskReadForm(BPMConnection cn, int taskid)
        {
            Package pkg = new Package(PackageType.Runtime_GetTaskReadForm, taskid);
            pkg.Send(cn);
            Package outPkg = Package.Receive(cn);
            string form = string.Empty;
            // The reply carries a single string in one segment, and an empty string is the
            // starting value before the read.
            Segment seg = outPkg.ReadSegment();
            seg.Read(ref form);
            return form;
        }

        //根据task获取表单模板
        public static string GetTaskReadFormMobile(BPMConnection cn, int taskid)
        {
            Package pkg = new Package(PackageType.Runtime_GetTaskReadFormMobile, taskid);
            pkg.Send(cn);
            Package outPkg = Package.Receive(cn);
            string form = string.Empty;
            Segment seg = outPkg.ReadSegment();
            seg.Read(ref form);
            return form;
        }

        public static FlowDataSet GetFormData(BPMConnection cn, int stepid)
        {
            Package pkg = new Package(PackageType.Runtime_GetFormData, stepid);
            pkg.Send(cn);
            Package outPkg = Package.Receive(cn);
            FlowDataSet fds = new FlowDataSet();
            outPkg.Read(fds);
            return fds;
        }

        public static FlowDataSet GetFormDataForRead(BPMConnection cn, int taskid)
        {
            Package pkg = new Package(PackageType.Runtime_GetFormDataForRead, taskid);
            pkg.Send(cn);
            Package outPkg = Package.Receive(cn);
            FlowDataSet fds = new FlowDataSet();
            outPkg.Read(fds);
            return fds;
        }

        public static FlowDataSet GetFormData(BPMConnection cn, string processName, Version version, string owner, int restartTaskID)
        {
            // Same positional order as GetPostInfo: process name, owner, version, then the restart
            // task id.
            Package pkg = new Package(PackageType.Runtime_GetFormDataWithRestartTaskID, processName, owner, version, restartTaskID);
            pkg.Send(cn);
            Package outPkg = Package.Receive(cn);
            FlowDataSet fds = new FlowDataSet();
            outPkg.Read(fds);
            return fds;
        }

        public static FlowDataSet GetFormData(BPMConnection cn, string processName, Version version, string owner)
        {
            // Delegates with -1 as the restart task id, as the GetPostInfo overload does.
            return GetFormData(cn, processName, version, owner, -1);
        }

        public static string GetStartNodeName(BPMConnection cn, string processName, Version version)
        {
            Package pkg = new Package(PackageType.Runtime_GetStartNodeName, processName, version);
            pkg.Send(cn);
            Package outPkg = Package.Receive(cn);
            string startNodeName = string.Empty;
            Segment seg = outPkg.ReadSegment();
            seg.Read(ref startNodeName);
            return startNodeName;
        }

        /// <summary>
        /// 获取流程回放节点与连接线状态
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="taskid"></param>
        /// <param name="nodes"></param>
        /// <param name="links"></param>
        public static void GetTaskTraceInfo(BPMConnection cn, int taskid, out TaskTrace.NodeItemCollection nodes, out TaskTrace.LinkItemCollection links)
        {
            Package pkg = new Package(PackageType.Runtime_TaskTrace_GetTaskTraceInfo, taskid);
            pkg.Send(cn);
            Package outPkg = Package.Receive(cn);
            // The reply holds the node items followed by the link items, so they must be read in
            // that order.
            nodes = new TaskTrace.NodeItemCollection();
            outPkg.Read(nodes);
            links = new TaskTrace.LinkItemCollection();
            outPkg.Read(links);
        }

        /// <summary>
        /// 获取流程回放节点与连接线状态
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="processName"></param>
        /// <param name="version"></param>
        /// <param name="nodes"></param>
        /// <param name="links"></param>
        public static void GetTaskTraceInfo(BPMConnection cn, string processName, Version version, out TaskTrace.NodeItemCollection nodes, out TaskTrace.LinkItemCollection links)
        {
            // Takes a process name and version instead of a task id and uses a different command.
            // The reply layout of nodes then links is the same.
            Package pkg = new Package(PackageType.Runtime_TaskTrace_GetTaskNoStartInfo, processName, version);
            pkg.Send(cn);
            Package outPkg = Package.Receive(cn);
            nodes = new TaskTrace.NodeItemCollection();
            outPkg.Read(nodes);
            links = new TaskTrace.LinkItemCollection();
            outPkg.Read(links);
        }

        /// <summary>
        /// 获取流程默认快照信息
        /// </summary>
        public static void GetKMInfo(BPMConnection cn, string processName, Version version, out string fileid, out TaskTrace.NodeItemCollection nodes, out TaskTrace.LinkItemCollection links)
        {
            Package pkg = new Package(PackageType.Runtime_KM_GetProcessKMInfo, processName, version);
            pkg.Send(cn);
            fileid = null;
            Package outPkg = Package.Receive(cn);
            // The file id comes first in its own segment, and the node and link collections follow
            // it in the same package.
            Segment seg = outPkg.ReadSegment();
            seg.Read(ref fileid);
            nodes = new TaskTrace.NodeItemCollection();
            outPkg.Read(nodes);
            links = new TaskTrace.LinkItemCollection();
            outPkg.Read(links);
        }

        public static BPMStepCollection GetForecastSteps(BPMConnection cn, string processName, Version version, string owner, string xmlData)
        {
            // Here the version precedes the owner, followed by the form data as an XML string.
            Package pkg = new Package(PackageType.Runtime_GetForecastSteps, processName, version, owner, xmlData);
            pkg.Send(cn);
            Package outPkg = Package.Receive(cn);
            BPMStepCollection steps = new BPMStepCollection();
            outPkg.Read(steps);
            return steps;
        }

        public static PostResult Post(BPMConnection cn, Stream xmlDataStream)
        {
            // The XML stream is placed in the request package, and the reply is read into a
            // PostResult.
            Package pkg = new Package(PackageType.Runtime_Post, xmlDataStream);
            pkg.Send(cn);
            Package outPkg = Package.Receive(cn);
            PostResult result = new PostResult();
            outPkg.Read(result);
            return result;
        }
        public static PostResult Post(BPMConnection cn, string xml)
        {
            // The string is encoded as UTF-8 bytes and wrapped in a memory stream, so the stream
            // overload can be reused.
            MemoryStream stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml));
            return Post(cn, stream);
        }
    }
}
