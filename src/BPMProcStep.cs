/*
 * Extends the generated step record with lazily created related collections, display-name
 * fallbacks and static calls that act on one workflow step over a BPMConnection. Apart from
 * GetStepPermision, which goes through BPMProcess.GetProcessInfo, each server call builds a
 * Package from a PackageType and its arguments, Sends it on cn and Receives the reply on the same
 * connection. It then reads the reply into a fresh object, reads scalar values from its first
 * segment, or discards it. Instance overloads pass this step's StepID to the static versions, and
 * Open fills the current object in place.
 */
using BPM.Resources;

namespace BPM.Client
{
    public class BPMProcStep : _BPMProcStep
    {
        #region 增加/覆盖属性
        private BPMStepCollection _consignSteps;
        /// <summary>
        /// Like the other collection properties below, the getter creates an empty collection on
        /// first access, so callers can add to it without a null check. Assigning null only resets
        /// it to a fresh empty collection on the next read.
        /// </summary>
        public BPMStepCollection ConsignSteps 
        {
            get 
            {
                if (_consignSteps == null) _consignSteps = new BPMStepCollection();
                return _consignSteps;
            }
            set { _consignSteps = value; }
        }

        private BPMStepCollection _informSteps;
        public BPMStepCollection InformSteps
        {
            get
            {
                if (_informSteps == null) _informSteps = new BPMStepCollection();
                return _informSteps;
            }
            set { _informSteps = value; }
        }

        private BPMStepCollection _indicateSteps;
        public BPMStepCollection IndicateSteps
        {
            get
            {
                if (_indicateSteps == null) _indicateSteps = new BPMStepCollection();
                return _indicateSteps;
            }
            set { _indicateSteps = value; }
        }

        private BPMStepCollection _tracePrevSteps;
        public BPMStepCollection TracePrevSteps
        {
            get
            {
                if (_tracePrevSteps == null) _tracePrevSteps = new BPMStepCollection();
                return _tracePrevSteps;
            }
            set { _tracePrevSteps = value; }
        }

        private BPMStepCollection _traceNextSteps;
        public BPMStepCollection TraceNextSteps
        {
            get
            {
                if (_traceNextSteps == null) _traceNextSteps = new BPMStepCollection();
                return _traceNextSteps;
            }
            set { _traceNextSteps = value; }
        }

        /// <summary>
        /// Uses the same lazy pattern as the step collections, but holds users rather than steps.
        /// </summary>
        private UserCollection _consignUsers;
        public UserCollection ConsignUsers
        {
            get
            {
                if (_consignUsers == null) _consignUsers = new UserCollection();
                return _consignUsers;
            }
            set { _consignUsers = value; }
        }
        #endregion

        /// <summary>
        /// 从 OwnerFullName 或 OwnerAccount 中获取显示用的名字
        /// </summary>
        public string OwnerDisplayName
        {
            get
            {
                // Falls back when the full name is null or empty. For example, an empty
                // OwnerFullName with OwnerAccount "u1" yields "u1". If both are missing, the
                // account value is returned as is, which can be null.
                if (!string.IsNullOrEmpty(OwnerFullName)) return OwnerFullName;
                else return OwnerAccount;
            }
        }

        /// <summary>
        /// 从 AgentFullName 或 AgentAccount 中获取显示用的名字
        /// </summary>
        public string AgentDisplayName
        {
            get
            {
                // Follows the same fallback rule as OwnerDisplayName, applied to the agent fields.
                if (!string.IsNullOrEmpty(AgentFullName)) return AgentFullName;
                else return AgentAccount;
            }
        }

        /// <summary>
        /// 从 RecipientFullName 或 RecipientAccount 中获取显示用的名字
        /// </summary>
        public string RecipientDisplayName
        {
            get
            {
                // Follows the same fallback rule, applied to the recipient fields.
                if (!string.IsNullOrEmpty(RecipientFullName)) return RecipientFullName;
                else return RecipientAccount;
            }
        }

        /// <summary>
        /// 从 HandlerFullName 或 HandlerAccount 中获取显示用的名字
        /// </summary>
        public string HandlerDisplayName
        {
            get
            {
                // Follows the same fallback rule, applied to the handler fields.
                if (!string.IsNullOrEmpty(HandlerFullName)) return HandlerFullName;
                else return HandlerAccount;
            }
        }

        /// <summary>
        /// 加载指定的流程节点
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="stepid"></param>
        /// <returns></returns>
        public static BPMProcStep Load(BPMConnection cn, int stepid)
        {
            // Creates an empty step and lets Open fill it, so a failed Open leaves no partly
            // loaded object with the caller.
            BPMProcStep item = new BPMProcStep();
            item.Open(cn, stepid);
            return item;
        }

        public void Open(BPMConnection cn, int stepid)
        {
            // The request carries only the step ID. The whole reply is read into this object,
            // overwriting its packable fields.
            Package pkg = new Package(PackageType.OpenStep, stepid);
            pkg.Send(cn);

            Package pkgRet = Package.Receive(cn);
            pkgRet.Read(this);
        }

        public static BPMStepCollection LoadPrevSteps(BPMConnection cn, int stepid)
        {
            Package pkg = new Package(PackageType.LoadPrevSteps, stepid);
            pkg.Send(cn);

            // The collection is created before the reply is read so that Read has a target to
            // append into. The list is empty if the reply holds no steps.
            BPMStepCollection items = new BPMStepCollection();
            Package pkgRet = Package.Receive(cn);
            pkgRet.Read(items);

            return items;
        }

        public BPMStepCollection LoadPrevSteps(BPMConnection cn)
        {
            // Forwards the StepID this object was loaded with, so the step must have been opened
            // or filled first.
            return LoadPrevSteps(cn, StepID);
        }

        public static BPMStepCollection LoadNextSteps(BPMConnection cn, int stepid)
        {
            Package pkg = new Package(PackageType.LoadNextSteps, stepid);
            pkg.Send(cn);

            // Mirrors LoadPrevSteps in the other direction, with the same
            // empty-collection-then-read sequence.
            BPMStepCollection items = new BPMStepCollection();
            Package pkgRet = Package.Receive(cn);
            pkgRet.Read(items);

            return items;
        }

        public BPMStepCollection LoadNextSteps(BPMConnection cn)
        {
            // Forwards this step's StepID, as the previous-steps overload does.
            return LoadNextSteps(cn, StepID);
        }

        /// <summary>
        /// 加载某个工作委托的委托人
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="consignid"></param>
        /// <returns></returns>
        public static UserCollection GetConsignUsers(BPMConnection cn, int consignid)
        {
            // The request carries the consign ID and the reply is read into a new UserCollection.
            Package pkg = new Package(PackageType.GetConsignUsers, consignid);
            pkg.Send(cn);
            Package pkgRet = Package.Receive(cn);
            UserCollection users = new UserCollection();
            pkgRet.Read(users);
            return users;
        }

        /// <summary>
        /// 加载某个工作委托的委托人
        /// </summary>
        /// <param name="cn"></param>
        /// <returns></returns>
        public UserCollection GetConsignUsers(BPMConnection cn)
        {
            // This object's StepID is sent as the consign ID for the static overload.
            return GetConsignUsers(cn, StepID);
        }

        public static void GetStepPermision(BPMConnection cn, int stepid, out NodePermision nodePermision, out StepProcessPermision stepProcessPermision)
        {
            // Takes one round trip through the process information call and copies out only its
            // two permission values.
            ProcessInfo processInfo = BPMProcess.GetProcessInfo(cn, stepid);
            nodePermision = processInfo.NodePermision;
            stepProcessPermision = processInfo.StepProcessPermision;
        }

        public static bool CanProcess(BPMConnection cn, int stepid)
        {
            Package pkg = new Package(PackageType.CanProcess, stepid);
            pkg.Send(cn);

            // can starts false so the ref read has an assigned value. The result is whatever
            // boolean the first segment of the reply holds.
            bool can = false;
            Package pkgRet = Package.Receive(cn);
            Segment segment = pkgRet.ReadSegment();
            segment.Read(ref can);

            return can;
        }

        /// <summary>
        /// 获取可以退到的所有节点
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="stepid"></param>
        /// <returns></returns>
        public static BPMStepCollection GetRecedableToSteps(BPMConnection cn, int stepid)
        {
            Package pkg = new Package(PackageType.GetRecedableToSteps, stepid);
            pkg.Send(cn);

            Package pkgRet = Package.Receive(cn);
            BPMStepCollection steps = new BPMStepCollection();
            pkgRet.Read(steps);
            return steps;
        }

        /// <summary>
        /// 获取节点的直接发送目标节点
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="stepid"></param>
        /// <returns></returns>
        public static BPMStepCollection GetDirectSendTargetSteps(BPMConnection cn, int stepid)
        {
            Package pkg = new Package(PackageType.GetDirectSendTargetSteps, stepid);
            pkg.Send(cn);

            Package pkgRet = Package.Receive(cn);
            BPMStepCollection steps = new BPMStepCollection();
            pkgRet.Read(steps);
            return steps;
        }

        /// <summary>
        /// 获取 共享节点 信息
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="stepid"></param>
        /// <returns></returns>
        public static UserCollection GetShareUsers(BPMConnection cn, int stepid)
        {
            Package pkg = new Package(PackageType.GetShareUsers, stepid);
            pkg.Send(cn);

            Package pkgRet = Package.Receive(cn);
            UserCollection users = new UserCollection();
            pkgRet.Read(users);
            return users;
        }

        /// <param name="cn"></param>
        /// <param name="stepid"></param>
        /// <param name="fileid"></param>
        /// <param name="spriteid"></param>
        public static void GetRelatedSprite(BPMConnection cn, int stepid,
            out string fileid, out string spriteid)
        {
            Package pkg = new Package(PackageType.GetRelatedSprite, stepid);
            pkg.Send(cn);

            // Out parameters must be assigned before the ref reads. Both start null and are then
            // filled from the reply.
            fileid = null;
            spriteid = null;

            Package pkgRet = Package.Receive(cn);
            Segment segment = pkgRet.ReadSegment();
            // The reply segment holds the file ID first and the sprite ID second, so these reads
            // must stay in this order.
            segment.Read(ref fileid);
            segment.Read(ref spriteid);
        }

        #region 节点处理
        /// <summary>
        /// 处理节点
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="stepid">节点ID</param>
        /// <returns></returns>
        public static PostResult Approve(BPMConnection cn, int stepid)
        {
            // Passes null comments, then the three-argument overload turns on batch approval.
            return Approve(cn, stepid, null);
        }

        /// <summary>
        /// 处理节点
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="stepid">节点ID</param>
        /// <param name="comments">处理批注</param>
        /// <returns></returns>
        public static PostResult Approve(BPMConnection cn, int stepid, string comments)
        {
            // Batch approval defaults to true here. Call the four-argument overload to switch it
            // off.
            return Approve(cn, stepid, comments, true);
        }

        /// <summary>
        /// 处理节点
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="stepid">节点ID</param>
        /// <param name="comments">处理批注</param>
        /// <param name="batchApprove">是否启用批量匹配</param>
        /// <returns></returns>
        public static PostResult Approve(BPMConnection cn, int stepid, string comments, bool batchApprove)
        {
            // Step ID, comments and the batch flag go into the request in this order. The reply is
            // read into a new PostResult.
            Package pkg = new Package(PackageType.Approve, stepid, comments, batchApprove);
            pkg.Send(cn);

            Package pkgRet = Package.Receive(cn);
            PostResult result = new PostResult();
            pkgRet.Read(result);
            return result;
        }

        /// <summary>
        /// 转交节点
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="stepid"></param>
        /// <param name="memberFullName"></param>
        /// <param name="comments"></param>
        /// <returns></returns>
        public static User Transfer(BPMConnection cn, int stepid, string memberFullName, string comments)
        {
            // The target member and the comments follow the step ID in the request. The reply is
            // read into a fresh User, which is returned.
            Package pkg = new Package(PackageType.Transfer, stepid, memberFullName, comments);
            pkg.Send(cn);

            User user = new User();
            Package pkgRet = Package.Receive(cn);
            pkgRet.Read(user);
            return user;
        }

        /// <summary>
        /// 指派节点(管理员)
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="stepid"></param>
        /// <param name="memberFullName"></param>
        /// <param name="comments"></param>
        /// <returns></returns>
        public static string AssignOwner(BPMConnection cn, int stepid, string memberFullName, string comments)
        {
            Package pkg = new Package(PackageType.AssignOwner, stepid, memberFullName, comments);
            pkg.Send(cn);

            Package pkgRet = Package.Receive(cn);
            // owner starts null and is filled from the first string in the reply segment.
            string owner = null;
            Segment segment = pkgRet.ReadSegment();
            segment.Read(ref owner);
            return owner;
        }

        /// <summary>
        /// 抢占
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="stepid"></param>
        public static int PickupShareStep(BPMConnection cn, int stepid)
        {
            Package pkg = new Package(PackageType.PickupShareStep, stepid);
            pkg.Send(cn);

            Package pkgRet = Package.Receive(cn);
            // newStepID starts at -1 and the reply's integer overwrites it. The returned value is
            // the step ID sent back by the server, not the one passed in.
            int newStepID = -1;
            Segment segment = pkgRet.ReadSegment();
            segment.Read(ref newStepID);
            return newStepID;
        }

        /// <summary>
        /// 放弃
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="stepid"></param>
        public static void PutbackShareStep(BPMConnection cn, int stepid)
        {
            Package pkg = new Package(PackageType.PutbackShareStep, stepid);
            pkg.Send(cn);

            // The reply is received and discarded, so the exchange on cn is complete before the
            // method returns.
            Package.Receive(cn);
        }

        /// <summary>
        /// 退回节点
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="fromStepId">从哪个节点退回</param>
        /// <param name="toStepIds">退回的目标步骤 ID(允许退回到多个节点上)</param>
        /// <param name="comments"></param>
        /// <returns>收到被退回事项的用户</returns>
        public static BPMStepCollection RecedeBack(BPMConnection cn, int fromStepId, int[] toStepIds, string comments)
        {
            // The array of target step IDs is sent whole, so one request can recede to several
            // steps. The returned collection is read from the reply.
            Package pkg = new Package(PackageType.RecedeBack, fromStepId, toStepIds, comments);
            pkg.Send(cn);

            Package pkgRet = Package.Receive(cn);
            BPMStepCollection steps = new BPMStepCollection();
            pkgRet.Read(steps);
            return steps;
        }

        /// <summary>
        /// 直接发送
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="stepid"></param>
        /// <returns></returns>
        public static BPMStepCollection DirectSend(BPMConnection cn, int stepid)
        {
            // Uses the same send and read-steps sequence as GetDirectSendTargetSteps, but with the
            // DirectSend request type.
            Package pkg = new Package(PackageType.DirectSend, stepid);
            pkg.Send(cn);

            Package pkgRet = Package.Receive(cn);
            BPMStepCollection steps = new BPMStepCollection();
            pkgRet.Read(steps);
            return steps;
        }

        /// <summary>
        /// 工作交接(当前用户向其它人交接工作)
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="stepid"></param>
        /// <param name="fromUid"></param>
        /// <param name="toMemberFullName"></param>
        /// <param name="comments"></param>
        /// <returns></returns>
        public static bool HandOverStep(BPMConnection cn, int stepid, string fromUid, string toMemberFullName, string comments)
        {
            // Step ID, source user, target member and comments go in this order. result starts
            // false until the reply's boolean is read.
            Package pkg = new Package(PackageType.HandOverStep, stepid, fromUid, toMemberFullName, comments);
            pkg.Send(cn);
            Package pkgRet = Package.Receive(cn);
            bool result = false;
            Segment segment = pkgRet.ReadSegment();
            segment.Read(ref result);
            return result;
        }

        /// <summary>
        /// 催办指定节点的处理人
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="stepid">指定的节点</param>
        /// <param name="uids">被催办人，如果为null，则催办所有处理人</param>
        /// <param name="comments">催办消息</param>
        /// <returns>被催办的用户</returns>
        public static UserCollection Remind(BPMConnection cn, int stepid, BPMObjectNameCollection uids, string comments)
        {
            // The comments are placed before uids in the request, reversing the parameter order. A
            // null uids is passed through unchanged.
            Package pkg = new Package(PackageType.StepRemind, stepid, comments, uids);

            pkg.Send(cn);
            Package pkgRet = Package.Receive(cn);
            UserCollection users = new UserCollection();
            pkgRet.Read(users);
            return users;
        }
        #endregion
    }
}
