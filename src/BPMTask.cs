/*
 * Extends the generated task record with static calls that query and change one workflow task, or
 * several, over a BPMConnection. Each server call builds a Package from a PackageType and its
 * arguments, Sends it on cn and Receives the reply on the same connection. It then reads the reply
 * into a fresh object, reads values from its first segment, or discards it. Shorter overloads
 * mostly pass null for the comments or for the process definition text and forward to the full
 * version. Load and Open mirror the step class, filling a task object from the server's reply.
 */
using System;
using System.Linq;


namespace BPM.Client
{
    public class BPMTask : _BPMTask
    {
        /// <summary>
        /// 加载指定的事项实例
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="taskid"></param>
        /// <returns></returns>
        public static BPMTask Load(BPMConnection cn, int taskid)
        {
            // Creates an empty task and lets Open fill it from the server before returning it.
            BPMTask item = new BPMTask();
            item.Open(cn, taskid);
            return item;
        }

        public void Open(BPMConnection cn, int taskid)
        {
            // Only the task ID is sent. The reply is read into this object, replacing its packable
            // fields.
            Package pkg = new Package(PackageType.OpenTask, taskid);
            pkg.Send(cn);

            Package pkgRet = Package.Receive(cn);
            pkgRet.Read(this);
        }

        /// <summary>
        /// 获取任务中所有未完成的 人工 节点
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="taskid"></param>
        /// <returns></returns>
        public static BPMStepCollection GetUnFinishedHumanSteps(BPMConnection cn, int taskid)
        {
            // The reply is read into a new collection, which is empty when no steps come back.
            Package pkg = new Package(PackageType.GetUnFinishedHumanSteps, taskid);
            pkg.Send(cn);

            Package pkgRet = Package.Receive(cn);
            BPMStepCollection steps = new BPMStepCollection();
            pkgRet.Read(steps);

            return steps;
        }

        /// <summary>
        /// 获取任务中所有的节点
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="taskid"></param>
        /// <returns></returns>
        public static BPMStepCollection GetAllSteps(BPMConnection cn, int taskid)
        {
            // Passing null as the process text selects the stored definition that the overload's
            // parameter note describes.
            return GetAllSteps(cn, taskid, null);
        }

        /// <summary>
        /// 获取任务中所有的节点
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="taskid"></param>
        /// <param name="specifiedProcess">如果为空，则使用 wf_Task.ProcessFileContent，否则使用该定义转化</param>
        /// <returns></returns>
        public static BPMStepCollection GetAllSteps(BPMConnection cn, int taskid, string specifiedProcess)
        {
            // The task ID and the optional process text go into one request. The steps are read
            // from the reply into a fresh collection.
            Package pkg = new Package(PackageType.LoadAllSteps, taskid, specifiedProcess);
            pkg.Send(cn);

            Package pkgRet = Package.Receive(cn);
            BPMStepCollection steps = new BPMStepCollection();
            pkgRet.Read(steps);

            return steps;
        }

        public static NodeCollection GetAllHumanNodesInProcessDefine(BPMConnection cn, int taskid)
        {
            // Returns nodes of the process definition, read into a NodeCollection, rather than
            // runtime steps.
            Package pkg = new Package(PackageType.GetAllHumanNodesInProcessDefine, taskid);
            pkg.Send(cn);

            Package pkgRet = Package.Receive(cn);
            NodeCollection nodes = new NodeCollection();
            pkgRet.Read(nodes);
            return nodes;
        }
        
        /// <summary>
        /// 获取任务的批注
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="taskid"></param>
        /// <returns></returns>
        public static CommentItemCollection GetComments(BPMConnection cn, int taskid)
        {
            // Forwards null as the specified process.
            return GetComments(cn, taskid, null);
        }

        /// <summary>
        /// 获取任务的批注
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="taskid"></param>
        /// <param name="sepcifiedProcess">用于幻影任务</param>
        /// <returns></returns>
        public static CommentItemCollection GetComments(BPMConnection cn, int taskid, string sepcifiedProcess)
        {
            // The process text follows the task ID in the request. The comments come back as a
            // CommentItemCollection filled by Read.
            Package pkg = new Package(PackageType.FetchTaskComments, taskid, sepcifiedProcess);
            pkg.Send(cn);
            Package pkgRet = Package.Receive(cn);
            CommentItemCollection coll = new CommentItemCollection();
            pkgRet.Read(coll);
            return coll;
        }

        /// <summary>
        /// 获取可以被取回的节点
        /// </summary>
        /// <param name="cn"></param>
        /// <returns></returns>
        public static BPMStepCollection GetPickbackableSteps(BPMConnection cn, int taskid)
        {
            // Only the task ID is sent. The pick-back candidates are read into a fresh step
            // collection.
            Package pkg = new Package(PackageType.GetPickBackableSteps, taskid);
            pkg.Send(cn);
            Package pkgRet = Package.Receive(cn);
            BPMStepCollection steps = new BPMStepCollection();
            pkgRet.Read(steps);
            return steps;
        }

        /// <summary>
        /// 获取发送预测节点
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="taskid"></param>
        /// <param name="xmlData"></param>
        /// <returns></returns>
        public static BPMStepCollection GetForecastSteps(BPMConnection cn, int taskid, string xmlData)
        {
            // The xml data is sent along with the task ID, and the forecast steps are read back
            // into a new collection.
            Package pkg = new Package(PackageType.GetForecastSteps, taskid, xmlData);
            pkg.Send(cn);
            Package pkgRet = Package.Receive(cn);
            BPMStepCollection steps = new BPMStepCollection();
            pkgRet.Read(steps);
            return steps;
        }

        #region 实例处理权限
        /// <summary>
        /// 对一个事项实例进行操作，需检查权限
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="stepid">当前正在执行的节点，可以为 -1</param>
        /// <param name="taskid"></param>
        /// <param name="perm"></param>
        /// <returns>true 表示可以，否则表示不能处理</returns>
        public static bool TaskOptPermCheck(BPMConnection cn, int taskid, int stepid, NodePermision perm)
        {
            // message is a required out argument of the overload and is dropped here, leaving only
            // the boolean.
            string message;
            return TaskOptPermCheck(cn, taskid, stepid, perm, out message);
        }

        /// <summary>
        /// 对一个事项实例进行操作，需检查权限
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="stepid">当前正在执行的节点，可以为 -1</param>
        /// <param name="taskid"></param>
        /// <param name="perm"></param>
        /// <param name="message">实例已锁定等提示信息</param>
        /// <returns>true 表示可以，否则表示不能处理</returns>
        public static bool TaskOptPermCheck(BPMConnection cn, int taskid, int stepid, NodePermision perm, out string message)
        {
            // The values go into the request as task ID, permission, step ID, which differs from
            // the method's parameter order.
            Package pkg = new Package(PackageType.TaskOptPermCheck, taskid, perm, stepid);
            pkg.Send(cn);

            bool can = false;
            // The reply holds the bool first and the message second, and the reads must follow
            // that order. message starts empty so the ref read has an assigned value.
            message = string.Empty;
            Package pkgRet = Package.Receive(cn);
            Segment segment = pkgRet.ReadSegment();
            segment.Read(ref can);
            segment.Read(ref message);

            return can;
        }

        /// <summary>
        /// 对一个事项实例进行操作，需检查权限
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="stepid">当前正在执行的节点，可以为 -1</param>
        /// <param name="taskid"></param>
        /// <param name="perms"></param>
        /// <returns>返回对应于 perms 顺序的一个数组</returns>
        public static bool[] TaskOptPermCheckExt(BPMConnection cn, int taskid, int stepid, NodePermision[] perms)
        {
            BPMList<long> paramPerms = new BPMList<long>();
            // Each permission is widened to long before sending. For example, a perms array of two
            // values becomes a two-element long array in the same order. An empty perms array
            // sends an empty array.
            foreach (NodePermision perm in perms) paramPerms.Add((long)perm);

            // Step ID comes before the array here, unlike the single-permission call, where the
            // permission precedes the step ID.
            Package pkg = new Package(PackageType.TaskOptPermCheckExt, taskid, stepid, paramPerms.ToArray());
            pkg.Send(cn);

            Package pkgRet = Package.Receive(cn);
            Segment segment = pkgRet.ReadSegment();
            bool[] result;
            // The result array is created by the segment read rather than allocated here, so its
            // length comes from the reply.
            segment.Read(out result);
            return result;
        }
        #endregion

        #region 节点处理方式
        /// <summary>
        /// 点击式处理，前提是节点的处理方式为“点击式处理”
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="clickToProcessItemGuid">处理项的 GUID</param>
        /// <param name="comments">处理批注</param>
        /// <returns></returns>
        public static PostResult ClickToProcess(BPMConnection cn, Guid clickToProcessItemGuid, string comments)
        {
            // The request is identified by the item's GUID, not by task or step ID. The reply is
            // read into a new PostResult.
            Package pkg = new Package(PackageType.ClickToProcess, clickToProcessItemGuid, comments);
            pkg.Send(cn);

            Package pkgRet = Package.Receive(cn);
            PostResult result = new PostResult();
            pkgRet.Read(result);
            return result;
        }

        public static PostResult ClickToProcess(BPMConnection cn, Guid clickToProcessItemGuid)
        {
            // Forwards null comments.
            return ClickToProcess(cn, clickToProcessItemGuid, null);
        }
        #endregion

        #region 实例处理
        /// <summary>
        /// 节点跳转
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="taskid">实例ID</param>
        /// <param name="stepid">要把谁跳转到 toStepName 节点</param>
        /// <param name="fromStepIds">从哪个节点跳转</param>
        /// <param name="toStepName"> fromStepIds 中的节点被跳转到哪个 toStepName 节点</param>
        /// <param name="comments">跳转批注</param>
        /// <returns></returns>
        public static BPMProcStep Jump(BPMConnection cn, int taskid, int stepid, int[] fromStepIds, string toStepName, string comments)
        {
            // The step ID is placed last in the request, after the source steps, target name and
            // comments. The returned step is read from the reply.
            Package pkg = new Package(PackageType.Jump, taskid, fromStepIds, toStepName, comments, stepid);
            pkg.Send(cn);

            BPMProcStep item = new BPMProcStep();
            Package pkgRet = Package.Receive(cn);
            pkgRet.Read(item);
            return item;
        }

        /// <summary>
        /// 节点跳转
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="taskid">实例ID</param>
        /// <param name="stepid">要把谁跳转到 toStepName 节点</param>
        /// <param name="fromStepIds">从哪个节点跳转</param>
        /// <param name="toStepName"> fromStepIds 中的节点被跳转到哪个 toStepName 节点</param>
        /// <returns></returns>
        public static BPMProcStep Jump(BPMConnection cn, int taskid, int stepid, int[] fromStepIds, string toStepName)
        {
            // Forwards null comments.
            return Jump(cn, taskid, stepid, fromStepIds, toStepName, null);
        }

        public static BPMStepCollection Repair(BPMConnection cn, int taskid, int[] closeStepIds, BPMObjectNameCollection createStepNames, string comments)
        {
            // The request order is task ID, steps to close, comments, then the names of steps to
            // create. The reply lists the resulting steps.
            Package pkg = new Package(PackageType.Repair, taskid, closeStepIds, comments, createStepNames);
            pkg.Send(cn);
            BPMStepCollection steps = new BPMStepCollection();
            Package pkgRet = Package.Receive(cn);
            pkgRet.Read(steps);
            return steps;
        }

        public static BPMStepCollection Repair(BPMConnection cn, int taskid, int[] closeStepIds, BPMObjectNameCollection createStepNames)
        {
            // Forwards null comments.
            return Repair(cn, taskid, closeStepIds, createStepNames, null);
        }

        /// <summary>
        /// 重新激活
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="taskid">任务ID</param>
        /// <param name="toStepIds">把 taskid 任务中的哪些节点激活</param>
        /// <param name="comments">如果为空，则保持原来批注不变，否则更改批注</param>
        /// <returns></returns>
        public static BPMStepCollection ReActive(BPMConnection cn, int taskid, int[] toStepIds, string comments)
        {
            // Task ID, the step IDs to reactivate and the comments go in one request. The
            // reactivated steps come back in the reply.
            Package pkg = new Package(PackageType.ReActive, taskid, toStepIds, comments);
            pkg.Send(cn);
            Package pkgRet = Package.Receive(cn);
            BPMStepCollection steps = new BPMStepCollection();
            pkgRet.Read(steps);
            return steps;
        }

        /// <summary>
        /// 否决实例
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="taskid"></param>
        public static void Reject(BPMConnection cn, int taskid)
        {
            // Forwards null comments.
            Reject(cn, taskid, null);
        }

        /// <summary>
        /// 否决实例
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="taskid"></param>
        /// <param name="comments"></param>
        public static void Reject(BPMConnection cn, int taskid, string comments)
        {
            // Nothing is read from the reply. Receiving it completes the exchange on cn before the
            // method returns.
            Package pkg = new Package(PackageType.Reject, taskid, comments);
            pkg.Send(cn);
            Package.Receive(cn);
        }

        /// <summary>
        /// 原路退回并重新启动
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="taskid"></param>
        public static User RecedeRestart(BPMConnection cn, int taskid)
        {
            // Forwards null comments.
            return RecedeRestart(cn, taskid, null);
        }

        /// <summary>
        /// 原路退回并重新启动
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="taskid"></param>
        /// <param name="comments">退回批注</param>
        public static User RecedeRestart(BPMConnection cn, int taskid, string comments)
        {
            // The reply is read into a new User, which is returned to the caller.
            Package pkg = new Package(PackageType.RecedeRestart, taskid, comments);
            pkg.Send(cn);

            User user = new User();
            Package pkgRet = Package.Receive(cn);
            pkgRet.Read(user);

            return user;
        }

        /// <summary>
        /// 作废
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="taskid"></param>
        public static void Abort(BPMConnection cn, int taskid)
        {
            // Forwards null comments.
            Abort(cn, taskid, null);
        }

        /// <summary>
        /// 作废
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="taskid"></param>
        /// <param name="comments">作废批注</param>
        public static void Abort(BPMConnection cn, int taskid, string comments)
        {
            // Sends the abort request and receives the reply without reading any data from it.
            Package pkg = new Package(PackageType.Abort, taskid, comments);
            pkg.Send(cn);
            Package.Receive(cn);
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="taskid"></param>
        public static void Delete(BPMConnection cn, int taskid)
        {
            // Forwards null comments.
            Delete(cn, taskid, null);
        }

        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="taskid"></param>
        /// <param name="comments">删除批注</param>
        public static void Delete(BPMConnection cn, int taskid, string comments)
        {
            // Uses the DeleteTask request type. Only the reply's arrival is awaited, and no data
            // is read.
            Package pkg = new Package(PackageType.DeleteTask, taskid, comments);
            pkg.Send(cn);
            Package.Receive(cn);
        }

        /// <summary>
        /// 取回节点重新启动(原路退回的反向操作)
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="taskid">实例ID</param>
        /// <returns>收到被取回事项的用户</returns>
        public static BPMProcStep PickBackRestart(BPMConnection cn, int taskid)
        {
            // Forwards null comments.
            return PickBackRestart(cn, taskid, null);
        }

        /// <summary>
        /// 取回节点重新启动(原路退回的反向操作)
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="taskid">实例ID</param>
        /// <param name="comments">取回批注</param>
        /// <returns></returns>
        public static BPMProcStep PickBackRestart(BPMConnection cn, int taskid, string comments)
        {
            // Reads the reply into a new BPMProcStep and returns that step.
            Package pkg = new Package(PackageType.PickbackRestart, taskid, comments);
            pkg.Send(cn);

            BPMProcStep step = new BPMProcStep();
            Package pkgRet = Package.Receive(cn);
            pkgRet.Read(step);
            return step;
        }

        /// <summary>
        /// 取回节点
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="taskid">实例ID</param>
        /// <returns>收到被取回事项的用户</returns>
        public static BPMProcStep PickBack(BPMConnection cn, int taskid)
        {
            // Forwards null comments to the two-argument form, which picks back by task alone.
            return PickBack(cn, taskid, null);
        }

        /// <summary>
        /// 取回节点
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="taskid">实例ID</param>
        /// <param name="comments">取回批注</param>
        /// <returns></returns>
        public static BPMProcStep PickBack(BPMConnection cn, int taskid, string comments)
        {
            Package pkg = new Package(PackageType.PickBack, taskid, comments);
            pkg.Send(cn);

            BPMProcStep step = new BPMProcStep();
            Package pkgRet = Package.Receive(cn);
            pkgRet.Read(step);
            return step;
        }

        /// <summary>
        /// Unlike the other overloads, this one names the step to pick back and uses the
        /// PickbackStep request type, sending task ID, step ID and comments in that order.
        /// </summary>
        public static BPMProcStep PickBack(BPMConnection cn, int taskid, int stepid, string comments)
        {
            Package pkg = new Package(PackageType.PickbackStep, taskid, stepid, comments);
            pkg.Send(cn);

            BPMProcStep step = new BPMProcStep();
            Package pkgRet = Package.Receive(cn);
            pkgRet.Read(step);
            return step;
        }

        /// <summary>
        /// 继续执行
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="taskid"></param>
        public static void Continue(BPMConnection cn, int taskid)
        {
            // Forwards null comments.
            Continue(cn, taskid, null);
        }

        /// <summary>
        /// 继续执行
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="taskid"></param>
        /// <param name="comments">继续执行批注</param>
        public static void Continue(BPMConnection cn, int taskid, string comments)
        {
            // Uses the ContinueTask request type and discards the reply.
            Package pkg = new Package(PackageType.ContinueTask, taskid, comments);
            pkg.Send(cn);
            Package.Receive(cn);
        }

        /// <summary>
        /// 公开
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="taskid"></param>
        /// <param name="account">必须要“/”</param>
        /// <returns></returns>
        public static User Public(BPMConnection cn, int taskid, string account)
        {
            // The account is sent as given, with no formatting here. The reply is read into a new
            // User.
            Package pkg = new Package(PackageType.PublicTask, taskid, account);
            pkg.Send(cn);

            User user = new User();
            Package pkgRet = Package.Receive(cn);
            pkgRet.Read(user);

            return user;
        }

        /// <summary>
        /// 公开任务
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="taskid"></param>
        /// <param name="sidType"></param>
        /// <param name="sid"></param>
        /// <returns></returns>
        public static void PublicExt(BPMConnection cn, int taskid, SIDType sidType, string sid)
        {
            // The SID type and SID follow the task ID. Nothing is read from the reply.
            Package pkg = new Package(PackageType.PublicTaskExt, taskid, sidType, sid);
            pkg.Send(cn);

            Package.Receive(cn);
        }

        /// <summary>
        /// 邀请会签
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="taskid"></param>
        /// <param name="accounts">任何范围，/Directory/Group/User 或 /Group/User 或 role/Group/User</param>
        /// <param name="comments"></param>
        /// <returns></returns>
        public static UserCollection InviteIndicate(BPMConnection cn, int taskid, BPMObjectNameCollection accounts, string comments)
        {
            // Comments are placed before the accounts in the request, reversing the parameter
            // order. The invited users come back in the reply.
            Package pkg = new Package(PackageType.IndicateTask, taskid, comments, accounts);
            pkg.Send(cn);
            Package pkgRet = Package.Receive(cn);
            UserCollection users = new UserCollection();
            pkgRet.Read(users);
            return users;
        }

        /// <summary>
        /// 取消邀请会签
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="stepid">任务的实例 ID</param>
        /// <returns></returns>
        public static void CancelInviteIndicate(BPMConnection cn, int stepid)
        {
            // The request carries only the ID passed in, and the reply is discarded.
            Package pkg = new Package(PackageType.CancelIndicateTask, stepid);
            pkg.Send(cn);
            Package.Receive(cn);
        }

        /// <summary>
        /// 邀请抄送
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="taskid"></param>
        /// <param name="accounts"></param>
        /// <param name="comments"></param>
        public static UserCollection Inform(BPMConnection cn, int taskid, BPMObjectNameCollection accounts, string comments)
        {
            // Like InviteIndicate, this sends the comments before the accounts and reads the
            // informed users from the reply.
            Package pkg = new Package(PackageType.InformTask, taskid, comments, accounts);
            pkg.Send(cn);
            Package pkgRet = Package.Receive(cn);
            UserCollection users = new UserCollection();
            pkgRet.Read(users);
            return users;
        }

        /// <summary>
        /// 取消抄送请求
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="stepid"></param>
        /// <returns></returns>
        public static void CancelInform(BPMConnection cn, int stepid)
        {
            // The request carries only the ID passed in, and the reply is discarded.
            Package pkg = new Package(PackageType.CancelInformTask, stepid);
            pkg.Send(cn);
            Package.Receive(cn);
        }

        /// <summary>
        /// 工作交接请求(别人主动交接给自己)
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="taskid"></param>
        /// <param name="fromUid">被交接人(当前用户某任务的节点的处理人)GUID</param>
        /// <param name="toMemberFullName">交接给的人</param>
        /// <param name="comments"></param>
        public static void HandOverRequest(BPMConnection cn, int taskid, string fromUid, string toMemberFullName, string comments)
        {
            // Task ID, source user, target member and comments go in that order. The reply is
            // received but not read.
            Package pkg = new Package(PackageType.HandOverRequest, taskid, fromUid, toMemberFullName, comments);
            pkg.Send(cn);
            Package.Receive(cn);
        }

        public static BPMStepCollection HandOverTask(BPMConnection cn, int taskid, string fromUid, string toMemberFullName, string comments)
        {
            // Sends the same arguments as HandOverRequest but under a different request type. The
            // affected steps are read back from the reply.
            Package pkg = new Package(PackageType.HandOverTask, taskid, fromUid, toMemberFullName, comments);
            pkg.Send(cn);
            Package pkgRet = Package.Receive(cn);
            BPMStepCollection steps = new BPMStepCollection();
            pkgRet.Read(steps);
            return steps;
        }

        public static void Pause(BPMConnection cn, int[] taskids)
        {
            // All task IDs travel in one request, so the whole batch is handled in a single round
            // trip.
            Package pkg = new Package(PackageType.Pause, taskids);
            pkg.Send(cn);

            Package.Receive(cn);
        }

        public static void Stop(BPMConnection cn, int[] taskids)
        {
            // Sends the batch of task IDs in one request and discards the reply.
            Package pkg = new Package(PackageType.Stop, taskids);
            pkg.Send(cn);

            Package.Receive(cn);
        }

        public static void Restart(BPMConnection cn, int[] taskids)
        {
            // Sends the batch of task IDs in one request and discards the reply.
            Package pkg = new Package(PackageType.Restart, taskids);
            pkg.Send(cn);

            Package.Receive(cn);
        }

        public static void ResetPermision(BPMConnection cn, int taskid)
        {
            // Uses the ResetPermission request type with only the task ID, and discards the reply.
            Package pkg = new Package(PackageType.ResetPermission, taskid);
            pkg.Send(cn);

            Package.Receive(cn);
        }
        #endregion
    }
}
