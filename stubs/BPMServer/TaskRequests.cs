// Stand-in for the BPM server: tasks, their steps and comments, drafts and attachment folders. It
// runs no engine: Post opens the steps that the start node's links lead to, Approve opens those
// that the processed step's node's links lead to, and every other request records its comments
// and changes the step or task it names in the plainest way its name says.
// Only the owner of an open step of a task that isn't paused or stopped may process it. A request
// naming a task or step that isn't stored is refused with a message.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using BPM.Client;

namespace BPMServer
{
    public class StoredStep
    {
        public BPMProcStep Step = new BPMProcStep();
        public StoredTask Task;
        public bool Processed;
        /// <summary>
        /// The step whose RecedeBack opened this one; -1 when none did.
        /// </summary>
        public int RecededFrom = -1;
        /// <summary>
        /// The step whose processing opened this one; -1 when none did.
        /// </summary>
        public int OpenedBy = -1;
        /// <summary>
        /// The account and full name that owned the step before PickupShareStep; null when not picked up.
        /// </summary>
        public string[] OwnerBeforePickup;
        /// <summary>
        /// IndicateTask or InformTask for a step that invites its owner; null for the others.
        /// </summary>
        public PackageType? Invitation;

        public override string ToString()
        {
            return Step.StepID + " (" + Step.NodeName + ", " + (Processed ? "processed" : "open, owner " + Step.OwnerAccount) + ")";
        }
    }

    public class StoredTask
    {
        public int TaskID;
        public BPMProcess Process;
        public string OwnerAccount;
        /// <summary>
        /// Paused or stopped: its steps can't be processed until it is continued or restarted.
        /// </summary>
        public bool Held;
        public List<StoredStep> Steps = new List<StoredStep>();
        public CommentItemCollection Comments = new CommentItemCollection();
    }

    public partial class StandInServer
    {
        private readonly Dictionary<int, StoredTask> _tasks = new Dictionary<int, StoredTask>();
        private readonly Dictionary<int, StoredStep> _steps = new Dictionary<int, StoredStep>();
        private readonly Dictionary<Guid, string> _drafts = new Dictionary<Guid, string>();
        private int _lastTaskID;
        private int _lastStepID;

        #region store helpers

        private StoredTask TaskArg(Package req)
        {
            int taskid = Int(req);
            StoredTask task;
            if (!_tasks.TryGetValue(taskid, out task))
                throw new RefusedException("Task " + taskid + " doesn't exist.");
            return task;
        }

        private StoredStep FindStep(int stepid)
        {
            StoredStep step;
            if (!_steps.TryGetValue(stepid, out step))
                throw new RefusedException("Step " + stepid + " doesn't exist.");
            return step;
        }

        private StoredStep StepArg(Package req)
        {
            return FindStep(Int(req));
        }

        private StoredStep StepOf(StoredTask task, int stepid)
        {
            StoredStep step = FindStep(stepid);
            if (step.Task != task)
                throw new RefusedException("Step " + stepid + " isn't a step of task " + task.TaskID + ".");
            return step;
        }

        private StoredStep[] StepsArg(Package req, StoredTask task)
        {
            return IntsArg(req).Select(id => StepOf(task, id)).ToArray();
        }

        private ProcessNode FindNode(StoredTask task, string nodeName)
        {
            ProcessNode node = task.Process.Nodes.FirstOrDefault(n => NameCompare.EquName(n.Name, nodeName));
            if (node == null)
                throw new RefusedException("Process " + task.Process.Name + " has no node " + nodeName + ".");
            return node;
        }

        private HumanProcessNode HumanNode(StoredTask task, string nodeName)
        {
            HumanProcessNode node = FindNode(task, nodeName) as HumanProcessNode;
            if (node == null)
                throw new RefusedException("Node " + nodeName + " is not a human node.");
            return node;
        }

        private static HumanProcessNode StartNodeOf(BPMProcess process)
        {
            HumanProcessNode start = process.Nodes.OfType<StartNode>().FirstOrDefault();
            if (start == null)
                throw new RefusedException("Process " + process.Name + " has no start node.");
            return start;
        }

        private static IEnumerable<string> LinkedFrom(StoredTask task, string nodeName)
        {
            return task.Process.Links.Where(l => NameCompare.EquName(l.FromNodeName, nodeName)).Select(l => l.ToNodeName);
        }

        /// <summary>
        /// The full name of the first stored member with the account; null when none has it.
        /// </summary>
        private string FullNameOf(string account)
        {
            foreach (StoredOU ou in _ous.Values)
                foreach (StoredMember m in ou.Members)
                    if (NameCompare.EquName(m.Member.UserAccount, account)) return m.Member.FullName;
            return null;
        }

        /// <summary>
        /// The stored user with the account, or a user holding just the account.
        /// </summary>
        private User UserOf(string account)
        {
            User user;
            if (account != null && _users.TryGetValue(account, out user))
                return user;
            return new User { Account = account };
        }

        private static string AccountOfFullName(string memberFullName)
        {
            return memberFullName == null ? null : memberFullName.Substring(memberFullName.LastIndexOf('/') + 1);
        }

        private StoredStep OpenStep(StoredTask task, string nodeName, string ownerAccount, string ownerFullName)
        {
            StoredStep step = new StoredStep { Task = task };
            step.Step.StepID = ++_lastStepID;
            step.Step.NodeName = FindNode(task, nodeName).Name;
            step.Step.OwnerAccount = ownerAccount;
            step.Step.OwnerFullName = ownerFullName ?? FullNameOf(ownerAccount);
            task.Steps.Add(step);
            _steps[step.Step.StepID] = step;
            return step;
        }

        private void ProcessStep(StoredStep step, string account)
        {
            step.Processed = true;
            step.Step.HandlerAccount = account;
            step.Step.HandlerFullName = FullNameOf(account);
        }

        /// <summary>
        /// Why the account can't process the step; null when it can: the step is open, its task
        /// is not paused or stopped, and the account owns it.
        /// </summary>
        private static string CantProcess(Session s, StoredStep step)
        {
            if (step.Processed)
                return "Step " + step.Step.StepID + " is already processed.";
            if (step.Task.Held)
                return "Task " + step.Task.TaskID + " is paused or stopped.";
            if (!NameCompare.EquName(step.Step.OwnerAccount, s.Account))
                return "Step " + step.Step.StepID + " is owned by " + step.Step.OwnerAccount + ", not " + s.Account + ".";
            return null;
        }

        /// <summary>
        /// Opens a step, owned by the account, at each node that the step's node links to.
        /// </summary>
        private List<StoredStep> OpenFrom(StoredStep from, string account)
        {
            List<StoredStep> opened = LinkedFrom(from.Task, from.Step.NodeName).Select(n => OpenStep(from.Task, n, account, null)).ToList();
            foreach (StoredStep st in opened)
                st.OpenedBy = from.Step.StepID;
            return opened;
        }

        /// <summary>
        /// Processes the step for the account, refusing when it can't, and opens the steps along
        /// its node's links; a step that an invitation opened opens none.
        /// </summary>
        private List<StoredStep> Advance(Session s, StoredStep step)
        {
            string cant = CantProcess(s, step);
            if (cant != null)
                throw new RefusedException(cant);
            ProcessStep(step, s.Account);
            return step.Invitation == null ? OpenFrom(step, s.Account) : new List<StoredStep>();
        }

        /// <summary>
        /// Closes the task's open steps that match, so that nobody can process them.
        /// </summary>
        private static StoredStep[] CloseOpen(StoredTask task, Func<StoredStep, bool> match)
        {
            StoredStep[] steps = task.Steps.Where(st => !st.Processed && match(st)).ToArray();
            foreach (StoredStep st in steps)
                st.Processed = true;
            return steps;
        }

        private static void SetOwner(StoredStep step, string memberFullName)
        {
            step.Step.OwnerFullName = memberFullName;
            step.Step.OwnerAccount = AccountOfFullName(memberFullName);
        }

        /// <summary>
        /// Records the comments, when the request carries any, under the task; stepid -1 for none.
        /// </summary>
        private string Comment(Session s, StoredTask task, int stepid, string comments)
        {
            if (comments == null)
                return "";
            task.Comments.Add(new CommentItem { Date = DateTime.Now, Account = s.Account, DisplayName = UserOf(s.Account).DisplayName, Comment = comments, StepID = stepid });
            return "; recorded comments \"" + comments + "\"";
        }

        private static BPMStepCollection Collect(IEnumerable<StoredStep> steps)
        {
            BPMStepCollection coll = new BPMStepCollection();
            foreach (StoredStep step in steps)
                coll.Add(step.Step);
            return coll;
        }

        private UserCollection Users(IEnumerable<string> accounts)
        {
            UserCollection users = new UserCollection();
            foreach (string account in accounts)
                users.Add(UserOf(account));
            return users;
        }

        private static string Ids(IEnumerable<StoredStep> steps)
        {
            return "[" + string.Join(", ", steps.Select(st => st.ToString())) + "]";
        }

        /// <summary>
        /// One segment holding the values, for replies that a library method reads from a single
        /// segment.
        /// </summary>
        private static Package OneSegment(Package req, params object[] values)
        {
            Package reply = new Package(req.Type);
            reply.BeginSegment();
            foreach (object v in values)
            {
                if (v is bool) reply.Write((bool)v);
                else if (v is bool[]) reply.Write((bool[])v);
                else reply.Write((string)v);
            }
            reply.EndSegment();
            return reply;
        }

        /// <summary>
        /// Whether the account may use perm on the step (any of the task's open steps when stepid
        /// is -1): the step is open, owned by the account, and its node's Permision holds perm.
        /// </summary>
        private bool Permits(Session s, StoredTask task, int stepid, NodePermision perm, out string message)
        {
            IEnumerable<StoredStep> steps = stepid == -1 ? (IEnumerable<StoredStep>)task.Steps : new[] { FindStep(stepid) };
            foreach (StoredStep step in steps.Where(st => st.Task == task))
            {
                if (CantProcess(s, step) != null)
                    continue;
                HumanProcessNode node = FindNode(task, step.Step.NodeName) as HumanProcessNode;
                if (node != null && (node.Permision & perm) == perm)
                {
                    message = s.Account + " may " + perm + " on step " + step;
                    return true;
                }
            }
            message = s.Account + " owns no open step of task " + task.TaskID + (stepid == -1 ? "" : " with id " + stepid) + " whose node allows " + perm;
            return false;
        }

        #endregion

        partial void RegisterTaskHandlers()
        {
            #region reading tasks

            // The posted XML names the process in a ProcessName child of its root element:
            // <Post><ProcessName>path</ProcessName></Post>. The newest stored version is used.
            Handle(PackageType.Runtime_Post, (s, req) =>
            {
                byte[] xml = null;
                req.ReadSegment().Read(ref xml);
                XmlDocument doc = new XmlDocument();
                try { doc.Load(new MemoryStream(xml ?? new byte[0])); }
                catch (XmlException e) { throw new RefusedException("The posted XML can't be read: " + e.Message); }
                XmlNode nameNode = doc.DocumentElement.SelectSingleNode("ProcessName");
                if (nameNode == null)
                    throw new RefusedException("The posted XML has no ProcessName element.");
                BPMProcess process = FindProcess(nameNode.InnerText.Trim(), null);
                HumanProcessNode start = StartNodeOf(process);
                StoredTask task = new StoredTask { TaskID = ++_lastTaskID, Process = process, OwnerAccount = s.Account };
                _tasks[task.TaskID] = task;
                StoredStep first = OpenStep(task, start.Name, s.Account, null);
                ProcessStep(first, s.Account);
                List<StoredStep> opened = OpenFrom(first, s.Account);
                Log(req, string.Format("process={0}: created task {1} of version {2} owned by {3}; step {4}; opened {5}",
                    process.Name, task.TaskID, process.Version, s.Account, first, Ids(opened)));
                return Reply(req, new PostResult { TaskID = task.TaskID });
            });
            Handle(PackageType.OpenTask, (s, req) =>
            {
                StoredTask task = TaskArg(req);
                Log(req, "taskid=" + task.TaskID + ": gave the task");
                return Reply(req, new BPMTask { TaskID = task.TaskID });
            });
            Handle(PackageType.LoadAllSteps, (s, req) =>
            {
                StoredTask task = TaskArg(req);
                string specified = Str(req);
                Log(req, string.Format("taskid={0} specifiedProcess={1}: gave {2}", task.TaskID, specified, Ids(task.Steps)));
                return Reply(req, Collect(task.Steps));
            });
            Handle(PackageType.GetUnFinishedHumanSteps, (s, req) =>
            {
                StoredTask task = TaskArg(req);
                StoredStep[] open = task.Steps.Where(st => !st.Processed && FindNode(task, st.Step.NodeName) is HumanProcessNode).ToArray();
                Log(req, "taskid=" + task.TaskID + ": gave " + Ids(open));
                return Reply(req, Collect(open));
            });
            Handle(PackageType.GetAllHumanNodesInProcessDefine, (s, req) =>
            {
                StoredTask task = TaskArg(req);
                NodeCollection nodes = new NodeCollection();
                nodes.AddRange(task.Process.Nodes.OfType<HumanProcessNode>());
                Log(req, "taskid=" + task.TaskID + ": gave nodes " + string.Join(", ", nodes.Select(n => n.Name)));
                return Reply(req, nodes);
            });
            Handle(PackageType.FetchTaskComments, (s, req) =>
            {
                StoredTask task = TaskArg(req);
                string specified = Str(req);
                Log(req, string.Format("taskid={0} specifiedProcess={1}: gave {2} comments", task.TaskID, specified, task.Comments.Count));
                return Reply(req, task.Comments);
            });
            Handle(PackageType.GetPickBackableSteps, (s, req) =>
            {
                StoredTask task = TaskArg(req);
                StoredStep[] steps = task.Steps.Where(st => st.Processed && NameCompare.EquName(st.Step.HandlerAccount, s.Account)).ToArray();
                Log(req, "taskid=" + task.TaskID + ": gave the steps " + s.Account + " processed " + Ids(steps));
                return Reply(req, Collect(steps));
            });
            // The forecast: a new step (StepID -1) at each node that an open step's node links to.
            Handle(PackageType.GetForecastSteps, (s, req) =>
            {
                StoredTask task = TaskArg(req);
                string xml = Str(req);
                BPMStepCollection steps = new BPMStepCollection();
                foreach (StoredStep open in task.Steps.Where(st => !st.Processed))
                    foreach (string node in LinkedFrom(task, open.Step.NodeName))
                        steps.Add(new BPMProcStep { NodeName = node, OwnerAccount = open.Step.OwnerAccount, OwnerFullName = open.Step.OwnerFullName });
                Log(req, string.Format("taskid={0} xml={1}: forecast nodes {2}", task.TaskID, xml, string.Join(", ", steps.Select(st => st.NodeName))));
                return Reply(req, steps);
            });

            #endregion

            #region reading steps

            Handle(PackageType.OpenStep, (s, req) =>
            {
                StoredStep step = StepArg(req);
                Log(req, "stepid=" + step.Step.StepID + ": gave " + step);
                return Reply(req, step.Step);
            });
            // Previous steps: the task's steps at nodes that link to the step's node; next steps:
            // those at nodes the step's node links to.
            Handle(PackageType.LoadPrevSteps, (s, req) =>
            {
                StoredStep step = StepArg(req);
                StoredStep[] prev = step.Task.Steps.Where(st => LinkedFrom(step.Task, st.Step.NodeName).Any(n => NameCompare.EquName(n, step.Step.NodeName))).ToArray();
                Log(req, "stepid=" + step.Step.StepID + ": gave " + Ids(prev));
                return Reply(req, Collect(prev));
            });
            Handle(PackageType.LoadNextSteps, (s, req) =>
            {
                StoredStep step = StepArg(req);
                string[] nodes = LinkedFrom(step.Task, step.Step.NodeName).ToArray();
                StoredStep[] next = step.Task.Steps.Where(st => nodes.Any(n => NameCompare.EquName(n, st.Step.NodeName))).ToArray();
                Log(req, "stepid=" + step.Step.StepID + ": gave " + Ids(next));
                return Reply(req, Collect(next));
            });
            // The library sends a step id as the consign id: the consigning user is that step's owner.
            Handle(PackageType.GetConsignUsers, (s, req) =>
            {
                StoredStep step = StepArg(req);
                Log(req, "consignid=" + step.Step.StepID + ": gave the step's owner " + step.Step.OwnerAccount);
                return Reply(req, Users(new[] { step.Step.OwnerAccount }));
            });
            Handle(PackageType.CanProcess, (s, req) =>
            {
                StoredStep step = StepArg(req);
                string cant = CantProcess(s, step);
                Log(req, "stepid=" + step.Step.StepID + ": " + (cant ?? s.Account + " can process " + step));
                return Reply(req, cant == null);
            });
            Handle(PackageType.GetRecedableToSteps, (s, req) =>
            {
                StoredStep step = StepArg(req);
                StoredStep[] steps = step.Task.Steps.Where(st => st.Processed && st.Step.HandlerAccount != null && st != step).ToArray();
                Log(req, "stepid=" + step.Step.StepID + ": gave the task's handled steps " + Ids(steps));
                return Reply(req, Collect(steps));
            });
            // Direct send goes back to the step that receded to this one.
            Handle(PackageType.GetDirectSendTargetSteps, (s, req) =>
            {
                StoredStep step = StepArg(req);
                StoredStep[] steps = step.Task.Steps.Where(st => st.Step.StepID == step.RecededFrom).ToArray();
                Log(req, "stepid=" + step.Step.StepID + ": gave the step it was receded from " + Ids(steps));
                return Reply(req, Collect(steps));
            });
            Handle(PackageType.GetShareUsers, (s, req) =>
            {
                StoredStep step = StepArg(req);
                Log(req, "stepid=" + step.Step.StepID + ": gave the step's owner " + step.Step.OwnerAccount);
                return Reply(req, Users(new[] { step.Step.OwnerAccount }));
            });
            // A step's sprite: its process's name as the file id and its node's name as the sprite id.
            Handle(PackageType.GetRelatedSprite, (s, req) =>
            {
                StoredStep step = StepArg(req);
                Log(req, "stepid=" + step.Step.StepID + ": gave " + step.Task.Process.Name + ", " + step.Step.NodeName);
                return OneSegment(req, step.Task.Process.Name, step.Step.NodeName);
            });
            Handle(PackageType.Runtime_GetProcessInfo, (s, req) =>
            {
                StoredStep step = StepArg(req);
                ProcessInfo info = new ProcessInfo { NodePermision = HumanNode(step.Task, step.Step.NodeName).Permision };
                Log(req, "stepid=" + step.Step.StepID + ": gave node " + step.Step.NodeName + "'s permision " + info.NodePermision);
                return Reply(req, info);
            });
            Handle(PackageType.Runtime_GetTaskReadForm, (s, req) =>
            {
                StoredTask task = TaskArg(req);
                string form = StartNodeOf(task.Process).Form;
                Log(req, "taskid=" + task.TaskID + ": gave the start node's form " + form);
                return Reply(req, form);
            });
            Handle(PackageType.Runtime_GetTaskReadFormMobile, (s, req) =>
            {
                StoredTask task = TaskArg(req);
                string form = StartNodeOf(task.Process).MobileForm;
                Log(req, "taskid=" + task.TaskID + ": gave the start node's mobile form " + form);
                return Reply(req, form);
            });
            Handle(PackageType.Runtime_GetFormData, (s, req) =>
            {
                StoredStep step = StepArg(req);
                FlowDataSet data = HumanNode(step.Task, step.Step.NodeName).ControlDataSet;
                Log(req, "stepid=" + step.Step.StepID + ": gave node " + step.Step.NodeName + "'s data set of " + data.Tables.Count + " tables");
                return Reply(req, data);
            });
            Handle(PackageType.Runtime_GetFormDataForRead, (s, req) =>
            {
                StoredTask task = TaskArg(req);
                FlowDataSet data = StartNodeOf(task.Process).ControlDataSet;
                Log(req, "taskid=" + task.TaskID + ": gave the start node's data set of " + data.Tables.Count + " tables");
                return Reply(req, data);
            });
            // The trace: the nodes the task has steps at, and the links from a processed step's
            // node to a node the task has a step at.
            Handle(PackageType.Runtime_TaskTrace_GetTaskTraceInfo, (s, req) =>
            {
                StoredTask task = TaskArg(req);
                BPM.Client.TaskTrace.NodeItemCollection nodes = new BPM.Client.TaskTrace.NodeItemCollection();
                foreach (string name in task.Steps.Select(st => st.Step.NodeName).Distinct(StringComparer.OrdinalIgnoreCase))
                    nodes.Add(new BPM.Client.TaskTrace.NodeItem { NodeName = name });
                BPM.Client.TaskTrace.LinkItemCollection links = new BPM.Client.TaskTrace.LinkItemCollection();
                foreach (Link link in task.Process.Links)
                    if (task.Steps.Any(st => st.Processed && NameCompare.EquName(st.Step.NodeName, link.FromNodeName))
                        && nodes.Any(n => NameCompare.EquName(n.NodeName, link.ToNodeName)))
                        links.Add(new BPM.Client.TaskTrace.LinkItem { FromNodeName = link.FromNodeName, ToNodeName = link.ToNodeName });
                Log(req, string.Format("taskid={0}: gave nodes {1}; links {2}", task.TaskID,
                    string.Join(", ", nodes.Select(n => n.NodeName)), string.Join(", ", links.Select(l => l.FromNodeName + "->" + l.ToNodeName))));
                return new Package(req.Type, nodes, links);
            });

            #endregion

            #region processing steps

            Handle(PackageType.Approve, (s, req) =>
            {
                StoredStep step = StepArg(req);
                string comments = Str(req);
                bool batch = Bool(req);
                List<StoredStep> opened = Advance(s, step);
                string said = Comment(s, step.Task, step.Step.StepID, comments);
                Log(req, string.Format("stepid={0} batchApprove={1}: {2} processed {3}; opened {4}{5}", step.Step.StepID, batch, s.Account, step, Ids(opened), said));
                return Reply(req, new PostResult { TaskID = step.Task.TaskID });
            });
            // A click-to-process item's Guid holds its step's id in its first four bytes
            // (new Guid(stepid, 0, 0, new byte[8])).
            Handle(PackageType.ClickToProcess, (s, req) =>
            {
                Guid item = GuidArg(req);
                string comments = Str(req);
                StoredStep step = FindStep(BitConverter.ToInt32(item.ToByteArray(), 0));
                List<StoredStep> opened = Advance(s, step);
                string said = Comment(s, step.Task, step.Step.StepID, comments);
                Log(req, string.Format("item={0}: processed {1} of task {2}; opened {3}{4}", item, step, step.Task.TaskID, Ids(opened), said));
                return Reply(req, new PostResult { TaskID = step.Task.TaskID });
            });
            Handle(PackageType.Transfer, (s, req) =>
            {
                StoredStep step = StepArg(req);
                string member = Str(req);
                string said = Comment(s, step.Task, step.Step.StepID, Str(req));
                SetOwner(step, member);
                Log(req, string.Format("stepid={0} member={1}: step owner now {2}{3}", step.Step.StepID, member, step.Step.OwnerAccount, said));
                return Reply(req, UserOf(step.Step.OwnerAccount));
            });
            Handle(PackageType.AssignOwner, (s, req) =>
            {
                StoredStep step = StepArg(req);
                string member = Str(req);
                string said = Comment(s, step.Task, step.Step.StepID, Str(req));
                SetOwner(step, member);
                Log(req, string.Format("stepid={0} member={1}: step owner now {2}{3}", step.Step.StepID, member, step.Step.OwnerFullName, said));
                return Reply(req, step.Step.OwnerFullName);
            });
            Handle(PackageType.PickupShareStep, (s, req) =>
            {
                StoredStep step = StepArg(req);
                step.OwnerBeforePickup = step.OwnerBeforePickup ?? new[] { step.Step.OwnerAccount, step.Step.OwnerFullName };
                step.Step.OwnerAccount = s.Account;
                step.Step.OwnerFullName = FullNameOf(s.Account);
                Log(req, "stepid=" + step.Step.StepID + ": step owner now " + s.Account);
                return Reply(req, step.Step.StepID);
            });
            Handle(PackageType.PutbackShareStep, (s, req) =>
            {
                StoredStep step = StepArg(req);
                if (step.OwnerBeforePickup == null)
                    throw new RefusedException("Step " + step.Step.StepID + " wasn't picked up.");
                step.Step.OwnerAccount = step.OwnerBeforePickup[0];
                step.Step.OwnerFullName = step.OwnerBeforePickup[1];
                step.OwnerBeforePickup = null;
                Log(req, "stepid=" + step.Step.StepID + ": step owner now " + step.Step.OwnerAccount + " again");
                return Reply(req);
            });
            // The from step is processed; a new step opens at each target step's node, owned by
            // that step's owner.
            Handle(PackageType.RecedeBack, (s, req) =>
            {
                StoredStep from = StepArg(req);
                StoredStep[] to = StepsArg(req, from.Task);
                if (from.Task.Held)
                    throw new RefusedException("Task " + from.Task.TaskID + " is paused or stopped.");
                string said = Comment(s, from.Task, from.Step.StepID, Str(req));
                ProcessStep(from, s.Account);
                List<StoredStep> opened = to.Select(t =>
                {
                    StoredStep reopened = OpenStep(from.Task, t.Step.NodeName, t.Step.OwnerAccount, t.Step.OwnerFullName);
                    reopened.RecededFrom = from.Step.StepID;
                    reopened.OpenedBy = from.Step.StepID;
                    return reopened;
                }).ToList();
                Log(req, string.Format("fromStepId={0} toStepIds={1}: processed {2}; opened {3}{4}", from.Step.StepID,
                    string.Join(",", to.Select(t => t.Step.StepID)), from, Ids(opened), said));
                return Reply(req, Collect(opened));
            });
            // The step is processed and a step opens at the node of the step it was receded from,
            // owned by that step's owner.
            Handle(PackageType.DirectSend, (s, req) =>
            {
                StoredStep step = StepArg(req);
                StoredStep target = step.Task.Steps.FirstOrDefault(st => st.Step.StepID == step.RecededFrom);
                if (target == null)
                    throw new RefusedException("Step " + step.Step.StepID + " wasn't receded to from another step.");
                if (step.Task.Held)
                    throw new RefusedException("Task " + step.Task.TaskID + " is paused or stopped.");
                ProcessStep(step, s.Account);
                StoredStep opened = OpenStep(step.Task, target.Step.NodeName, target.Step.OwnerAccount, target.Step.OwnerFullName);
                opened.OpenedBy = step.Step.StepID;
                Log(req, string.Format("stepid={0}: processed {1}; opened {2}", step.Step.StepID, step, opened));
                return Reply(req, Collect(new[] { opened }));
            });
            // The owner changes only when fromUid is the step owner's account; the reply says whether.
            Handle(PackageType.HandOverStep, (s, req) =>
            {
                StoredStep step = StepArg(req);
                string fromUid = Str(req);
                string to = Str(req);
                string said = Comment(s, step.Task, step.Step.StepID, Str(req));
                bool done = NameCompare.EquName(step.Step.OwnerAccount, fromUid);
                if (done)
                    SetOwner(step, to);
                Log(req, string.Format("stepid={0} fromUid={1} to={2}: {3}{4}", step.Step.StepID, fromUid, to, done ? "step owner now " + step.Step.OwnerAccount : "not the owner, nothing changed", said));
                return Reply(req, done);
            });
            // Reminds the named accounts, or the step's owner when none is named.
            Handle(PackageType.StepRemind, (s, req) =>
            {
                StoredStep step = StepArg(req);
                string said = Comment(s, step.Task, step.Step.StepID, Str(req));
                BPMObjectNameCollection uids = Names(req);
                string[] accounts = uids.Count == 0 ? new[] { step.Step.OwnerAccount } : uids.ToArray();
                Log(req, string.Format("stepid={0}: reminded {1}{2}", step.Step.StepID, string.Join(", ", accounts), said));
                return Reply(req, Users(accounts));
            });

            #endregion

            #region acting on tasks

            Handle(PackageType.TaskOptPermCheck, (s, req) =>
            {
                StoredTask task = TaskArg(req);
                NodePermision perm = EnumArg<NodePermision>(req);
                int stepid = Int(req);
                string message;
                bool can = Permits(s, task, stepid, perm, out message);
                Log(req, string.Format("taskid={0} perm={1} stepid={2}: {3}", task.TaskID, perm, stepid, message));
                return OneSegment(req, can, message);
            });
            Handle(PackageType.TaskOptPermCheckExt, (s, req) =>
            {
                StoredTask task = TaskArg(req);
                int stepid = Int(req);
                long[] perms = null;
                req.ReadSegment().Read(ref perms);
                string message;
                bool[] can = (perms ?? new long[0]).Select(p => Permits(s, task, stepid, (NodePermision)p, out message)).ToArray();
                Log(req, string.Format("taskid={0} stepid={1} perms={2}: {3}", task.TaskID, stepid,
                    string.Join(",", (perms ?? new long[0]).Select(p => ((NodePermision)p).ToString())), string.Join(",", can)));
                return OneSegment(req, can);
            });
            // Jump: the from steps are processed and a step opens at toStepName, owned by the owner
            // of the step being jumped.
            Handle(PackageType.Jump, (s, req) =>
            {
                StoredTask task = TaskArg(req);
                StoredStep[] from = StepsArg(req, task);
                string toNode = Str(req);
                string comments = Str(req);
                int stepid = Int(req);
                StoredStep jumped = stepid == -1 ? null : StepOf(task, stepid);
                FindNode(task, toNode);
                string said = Comment(s, task, stepid, comments);
                foreach (StoredStep f in from)
                    ProcessStep(f, s.Account);
                StoredStep opened = jumped == null ? OpenStep(task, toNode, s.Account, null)
                    : OpenStep(task, toNode, jumped.Step.OwnerAccount, jumped.Step.OwnerFullName);
                Log(req, string.Format("taskid={0} from={1} to={2} stepid={3}: processed {1}; opened {4}{5}", task.TaskID, Ids(from), toNode, stepid, opened, said));
                return Reply(req, opened.Step);
            });
            Handle(PackageType.Repair, (s, req) =>
            {
                StoredTask task = TaskArg(req);
                StoredStep[] close = StepsArg(req, task);
                string comments = Str(req);
                BPMObjectNameCollection names = Names(req);
                foreach (string n in names)
                    FindNode(task, n);
                string said = Comment(s, task, -1, comments);
                foreach (StoredStep c in close)
                    ProcessStep(c, s.Account);
                List<StoredStep> opened = names.Select(n => OpenStep(task, n, s.Account, null)).ToList();
                Log(req, string.Format("taskid={0}: closed {1}; opened {2}{3}", task.TaskID, Ids(close), Ids(opened), said));
                return Reply(req, Collect(opened));
            });
            // Reopens the named steps themselves.
            Handle(PackageType.ReActive, (s, req) =>
            {
                StoredTask task = TaskArg(req);
                StoredStep[] steps = StepsArg(req, task);
                string said = Comment(s, task, -1, Str(req));
                foreach (StoredStep st in steps)
                {
                    st.Processed = false;
                    st.Step.HandlerAccount = st.Step.HandlerFullName = null;
                }
                Log(req, string.Format("taskid={0}: reopened {1}{2}", task.TaskID, Ids(steps), said));
                return Reply(req, Collect(steps));
            });
            // Reject and Abort end the task: its open steps close.
            foreach (PackageType type in new[] { PackageType.Reject, PackageType.Abort })
                Handle(type, (s, req) =>
                {
                    StoredTask task = TaskArg(req);
                    string said = Comment(s, task, -1, Str(req));
                    Log(req, "taskid=" + task.TaskID + ": closed " + Ids(CloseOpen(task, st => true)) + said);
                    return Reply(req, task.TaskID);
                });
            Handle(PackageType.DeleteTask, (s, req) =>
            {
                StoredTask task = TaskArg(req);
                string comments = Str(req);
                _tasks.Remove(task.TaskID);
                foreach (StoredStep st in task.Steps)
                    _steps.Remove(st.Step.StepID);
                Log(req, string.Format("taskid={0} comments={1}: deleted the task and its steps", task.TaskID, comments));
                return Reply(req, task.TaskID);
            });
            Handle(PackageType.ContinueTask, (s, req) =>
            {
                StoredTask task = TaskArg(req);
                string said = Comment(s, task, -1, Str(req));
                task.Held = false;
                Log(req, "taskid=" + task.TaskID + ": its steps may be processed again" + said);
                return Reply(req, task.TaskID);
            });
            // RecedeRestart and PickbackRestart close the open steps and open one at the start
            // node, owned by the task's owner or by the caller.
            foreach (PackageType type in new[] { PackageType.RecedeRestart, PackageType.PickbackRestart })
                Handle(type, (s, req) =>
                {
                    StoredTask task = TaskArg(req);
                    string said = Comment(s, task, -1, Str(req));
                    string owner = req.Type == PackageType.RecedeRestart ? task.OwnerAccount : s.Account;
                    StoredStep[] closed = CloseOpen(task, st => true);
                    StoredStep opened = OpenStep(task, StartNodeOf(task.Process).Name, owner, null);
                    Log(req, string.Format("taskid={0}: closed {1}; opened {2}{3}", task.TaskID, Ids(closed), opened, said));
                    return req.Type == PackageType.RecedeRestart ? Reply(req, UserOf(owner)) : Reply(req, opened.Step);
                });
            // Picks back the latest step the account processed: a step opens at its node, owned
            // by the account, and the steps its processing opened that are still open close.
            Handle(PackageType.PickBack, (s, req) =>
            {
                StoredTask task = TaskArg(req);
                string comments = Str(req);
                StoredStep last = task.Steps.LastOrDefault(st => st.Processed && NameCompare.EquName(st.Step.HandlerAccount, s.Account));
                if (last == null)
                    throw new RefusedException(s.Account + " processed no step of task " + task.TaskID + ".");
                string said = Comment(s, task, last.Step.StepID, comments);
                StoredStep[] closed = CloseOpen(task, st => st.OpenedBy == last.Step.StepID);
                StoredStep opened = OpenStep(task, last.Step.NodeName, s.Account, null);
                Log(req, string.Format("taskid={0}: picked back {1}; closed {2}; opened {3}{4}", task.TaskID, last, Ids(closed), opened, said));
                return Reply(req, opened.Step);
            });
            Handle(PackageType.PickbackStep, (s, req) =>
            {
                StoredTask task = TaskArg(req);
                StoredStep step = StepOf(task, Int(req));
                string said = Comment(s, task, step.Step.StepID, Str(req));
                StoredStep[] closed = CloseOpen(task, st => st.OpenedBy == step.Step.StepID);
                StoredStep opened = OpenStep(task, step.Step.NodeName, s.Account, null);
                Log(req, string.Format("taskid={0} stepid={1}: closed {2}; opened {3}{4}", task.TaskID, step.Step.StepID, Ids(closed), opened, said));
                return Reply(req, opened.Step);
            });
            Handle(PackageType.PublicTask, (s, req) =>
            {
                StoredTask task = TaskArg(req);
                string account = AccountOfFullName(Str(req));
                GrantRead(task, SIDType.Account, OrgSIDFromName(SIDType.Account, account));
                Log(req, string.Format("taskid={0} account={1}: granted Read on the task", task.TaskID, account));
                return Reply(req, UserOf(account));
            });
            Handle(PackageType.PublicTaskExt, (s, req) =>
            {
                StoredTask task = TaskArg(req);
                SIDType sidType = EnumArg<SIDType>(req);
                string sid = Str(req);
                GrantRead(task, sidType, sid);
                Log(req, string.Format("taskid={0} sidType={1} sid={2} ({3}): granted Read on the task", task.TaskID, sidType, sid, OrgNameFromSID(sidType, sid)));
                return Reply(req, task.TaskID);
            });
            foreach (PackageType type in new[] { PackageType.IndicateTask, PackageType.InformTask })
                Handle(type, (s, req) =>
                {
                    StoredTask task = TaskArg(req);
                    string said = Comment(s, task, -1, Str(req));
                    string[] accounts = Names(req).Select(AccountOfFullName).ToArray();
                    string node = task.Steps[task.Steps.Count - 1].Step.NodeName;
                    List<StoredStep> opened = accounts.Select(a => OpenStep(task, node, a, null)).ToList();
                    foreach (StoredStep st in opened)
                        st.Invitation = req.Type;
                    Log(req, string.Format("taskid={0} accounts={1}: opened {2}{3}", task.TaskID, string.Join(",", accounts), Ids(opened), said));
                    return Reply(req, Users(accounts));
                });
            // A cancel removes a step that the matching invitation opened.
            foreach (PackageType[] types in new[] { new[] { PackageType.CancelIndicateTask, PackageType.IndicateTask }, new[] { PackageType.CancelInformTask, PackageType.InformTask } })
                Handle(types[0], (s, req) =>
                {
                    StoredStep step = StepArg(req);
                    if (step.Invitation != types[1])
                        throw new RefusedException("Step " + step.Step.StepID + " wasn't opened by " + types[1] + ".");
                    step.Task.Steps.Remove(step);
                    _steps.Remove(step.Step.StepID);
                    Log(req, "stepid=" + step.Step.StepID + ": removed " + step);
                    return Reply(req, step.Step.StepID);
                });
            // The task's open steps owned by fromUid (an account) pass to the member.
            foreach (PackageType type in new[] { PackageType.HandOverRequest, PackageType.HandOverTask })
                Handle(type, (s, req) =>
                {
                    StoredTask task = TaskArg(req);
                    string fromUid = Str(req);
                    string to = Str(req);
                    string said = Comment(s, task, -1, Str(req));
                    StoredStep[] steps = task.Steps.Where(st => !st.Processed && NameCompare.EquName(st.Step.OwnerAccount, fromUid)).ToArray();
                    foreach (StoredStep st in steps)
                        SetOwner(st, to);
                    Log(req, string.Format("taskid={0} fromUid={1} to={2}: handed over {3}{4}", task.TaskID, fromUid, to, Ids(steps), said));
                    return Reply(req, Collect(steps));
                });
            foreach (PackageType type in new[] { PackageType.Pause, PackageType.Stop, PackageType.Restart })
                Handle(type, (s, req) =>
                {
                    int[] ids = IntsArg(req);
                    foreach (int id in ids)
                        if (!_tasks.ContainsKey(id))
                            throw new RefusedException("Task " + id + " doesn't exist.");
                    foreach (int id in ids)
                        _tasks[id].Held = req.Type != PackageType.Restart;
                    Log(req, "taskids=" + string.Join(",", ids) + (req.Type == PackageType.Restart ? ": steps may be processed again" : ": steps can't be processed"));
                    return Reply(req, ids);
                });
            Handle(PackageType.ResetPermission, (s, req) =>
            {
                StoredTask task = TaskArg(req);
                Log(req, "taskid=" + task.TaskID + ": nothing changed");
                return Reply(req, task.TaskID);
            });

            #endregion

            #region drafts and attachments

            Handle(PackageType.Wf_DraftTaskUpdataName, (s, req) =>
            {
                Guid guid = GuidArg(req);
                string name = Str(req);
                bool existed = _drafts.ContainsKey(guid);
                _drafts[guid] = name;
                Log(req, string.Format("draft={0} name={1}: {2}", guid, name, existed ? "renamed" : "created"));
                return Reply(req, guid);
            });
            Handle(PackageType.DraftGet, (s, req) =>
            {
                Guid guid = GuidArg(req);
                string name;
                if (!_drafts.TryGetValue(guid, out name))
                    throw new RefusedException("Draft " + guid + " doesn't exist.");
                Log(req, "draft=" + guid + ": gave name " + name);
                return Reply(req, new BPMDraft { DraftGuid = guid, Name = name });
            });
            Handle(PackageType.Wf_DraftTaskDel, (s, req) =>
            {
                Guid guid = GuidArg(req);
                if (!_drafts.Remove(guid))
                    throw new RefusedException("Draft " + guid + " doesn't exist.");
                Log(req, "draft=" + guid + ": deleted");
                return Reply(req, guid);
            });
            // A draft's attachments may come before the draft is named, so its Guid needn't be
            // stored; a task id must name a task.
            Handle(PackageType.GetAttachmentsPath, (s, req) =>
            {
                Guid guid = GuidArg(req);
                string path = Path.Combine(Str(req), guid.ToString());
                Log(req, "draft=" + guid + ": gave " + path);
                return Reply(req, path);
            });
            Handle(PackageType.GetAttachmentsPathTaskId, (s, req) =>
            {
                StoredTask task = TaskArg(req);
                string path = Path.Combine(Str(req), task.TaskID.ToString());
                Log(req, "taskid=" + task.TaskID + ": gave " + path);
                return Reply(req, path);
            });
            Handle(PackageType.GetAttachmentsList, (s, req) =>
            {
                Guid guid = GuidArg(req);
                return FileList(req, Path.Combine(Str(req), guid.ToString()));
            });
            Handle(PackageType.GetAttachmentsListTaskId, (s, req) =>
            {
                StoredTask task = TaskArg(req);
                return FileList(req, Path.Combine(Str(req), task.TaskID.ToString()));
            });

            #endregion
        }

        /// <summary>
        /// The names of the files in the folder, sorted; none when it doesn't exist.
        /// </summary>
        private Package FileList(Package req, string folder)
        {
            BPMObjectNameCollection names = new BPMObjectNameCollection();
            if (Directory.Exists(folder))
                names.AddRange(Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            Log(req, "folder=" + folder + ": gave " + string.Join(", ", names));
            return Reply(req, names);
        }
    }
}
