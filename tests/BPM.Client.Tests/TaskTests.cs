/*
 * Exercises task and step operations of the client against the in-process server over loopback
 * connections. Each test posts its own task from a freshly saved four-node chain Start, Check,
 * Sign, End under a unique path, so tests sharing the server's store don't see each other's tasks.
 * Steps are then found by node name, acted on, and read back to check which steps are open, who
 * owns or handled them and which comments were kept, in the order the actions ran. Refusals are
 * checked by the text of the BPMException message.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using BPM.Client;
using BPM.Client.Security;
using BPM.Client.TaskTrace;
using Xunit;

namespace BPM.Client.Tests
{
    public class TaskTests
    {
        /// <summary>
        /// Saves Start -> Check -> Sign -> End under a new path and posts a task of it; gives the TaskID.
        /// </summary>
        private static int PostTask(BPMConnection cn, out string path)
        {
            // The path is both the process name that Post looks up and the file id that
            // GetRelatedSprite later reports for this task's steps.
            path = StandIn.Unique("Expense");
            BPMProcess process = new BPMProcess();
            // The start node's forms are what GetTaskReadForm and GetTaskReadFormMobile return for
            // the task, and its Requests table is what GetFormDataForRead returns.
            StartNode start = new StartNode { Name = "Start", Form = "read.aspx", MobileForm = "read.mobile" };
            start.ControlDataSet.Tables.Add(new FlowDataTable { DataSourceName = "Default", TableName = "Requests" });
            // Check carries Read and Check permissions and an Orders table, which step permission
            // queries and GetFormData return; Sign keeps the defaults.
            ActivityNode check = new ActivityNode { Name = "Check", Permision = NodePermision.Read | NodePermision.Check };
            check.ControlDataSet.Tables.Add(new FlowDataTable { DataSourceName = "Default", TableName = "Orders" });
            process.Nodes.Add(start);
            process.Nodes.Add(check);
            process.Nodes.Add(new ActivityNode { Name = "Sign" });
            process.Nodes.Add(new EndNode { Name = "End" });
            // Links name nodes rather than holding them, so the names must match the nodes added
            // above; approving a step opens the next node along these links.
            foreach (string[] link in new[] { new[] { "Start", "Check" }, new[] { "Check", "Sign" }, new[] { "Sign", "End" } })
                process.Links.Add(new Link { FromNodeName = link[0], ToNodeName = link[1] });
            // Saved before posting, because Post finds the process only by this path.
            process.SaveAsNewVersion(cn, path, false);
            // Only the TaskID of the posted task is kept.
            return BPMProcess.Post(cn, Xml(path)).TaskID;
        }

        /// <summary>
        /// For tests that never need the process path.
        /// </summary>
        private static int PostTask(BPMConnection cn)
        {
            string path;
            return PostTask(cn, out path);
        }

        /// <summary>
        /// The post document carries nothing but the process name; a post without one is refused
        /// with a "no ProcessName" message.
        /// </summary>
        private static string Xml(string path)
        {
            return "<Post><ProcessName>" + path + "</ProcessName></Post>";
        }

        private static int StepAt(BPMConnection cn, int taskid, string node)
        {
            // Last, because one node can own several steps after pickback, recede or reactivation,
            // and the newest is the one to act on. Throws InvalidOperationException if the node
            // has no step yet.
            return BPMTask.GetAllSteps(cn, taskid).Last(s => s.NodeName == node).StepID;
        }

        private static string[] Names<T>(System.Collections.Generic.IEnumerable<T> items, Func<T, string> name)
        {
            // Turns a collection into a string array so Assert.Equal compares element by element
            // and in order.
            return items.Select(name).ToArray();
        }

        [Fact]
        public void PostCreatesATaskWhoseStepsNodesCommentsAndForecastReadBack()
        {
            BPMConnection cn = StandIn.Connect("alice");
            string path;
            int id = PostTask(cn, out path);
            // The stream overload posts the same process again; ids rise, so the second task's id
            // is larger.
            int id2 = BPMProcess.Post(cn, new MemoryStream(Encoding.UTF8.GetBytes(Xml(path)))).TaskID;
            Assert.True(id > 0 && id2 > id);
            Assert.Equal(id, BPMTask.Load(cn, id).TaskID);
            BPMTask task = new BPMTask();
            task.Open(cn, id2);
            Assert.Equal(id2, task.TaskID);

            // Right after posting only Start and Check have steps: Start is handled by the poster,
            // while Check has no handler yet but is owned by the poster. Sign gets a step only
            // once Check is processed.
            BPMStepCollection steps = BPMTask.GetAllSteps(cn, id);
            Assert.Equal(new[] { "Start", "Check" }, Names(steps, s => s.NodeName));
            Assert.Equal("alice", steps[0].HandlerAccount);
            Assert.Null(steps[1].HandlerAccount);
            Assert.Equal("alice", steps[1].OwnerAccount);
            // Passing the process path gives the same two steps.
            Assert.Equal(2, BPMTask.GetAllSteps(cn, id, path).Count);
            Assert.Equal("Check", Assert.Single(BPMTask.GetUnFinishedHumanSteps(cn, id)).NodeName);
            // Human nodes come from the definition, so Sign is listed before it has a step and the
            // end node is not.
            Assert.Equal(new[] { "Start", "Check", "Sign" }, Names(BPMTask.GetAllHumanNodesInProcessDefine(cn, id), n => n.Name));

            Assert.Equal("Start", Assert.Single(BPMTask.GetPickbackableSteps(cn, id)).NodeName);
            // The forecast is the step Check would open; StepID -1 marks it as not yet created.
            BPMProcStep forecast = Assert.Single(BPMTask.GetForecastSteps(cn, id, "<Data/>"));
            Assert.Equal(new object[] { "Sign", -1 }, new object[] { forecast.NodeName, forecast.StepID });

            Assert.Empty(BPMTask.GetComments(cn, id));
            // Reject ends the task, yet its comments stay readable. The comment is tied to no
            // step, so its StepID is -1, and its date is the server's current time.
            BPMTask.Reject(cn, id, "looked at it");
            CommentItem comment = Assert.Single(BPMTask.GetComments(cn, id, path));
            Assert.Equal(new object[] { "alice", "looked at it", -1 }, new object[] { comment.Account, comment.Comment, comment.StepID });
            Assert.True((DateTime.Now - comment.Date).TotalMinutes < 1);
            // The overload without the path finds the same single comment.
            Assert.Single(BPMTask.GetComments(cn, id));
            cn.Close();
        }

        [Fact]
        public void AStepReadsBackWithItsNeighboursUsersPermisionFormsAndTrace()
        {
            BPMConnection cn = StandIn.Connect("alice");
            string path;
            int id = PostTask(cn, out path);
            // Step ids are taken once here; this task is never picked back or receded, so they
            // stay the newest for their nodes.
            int start = StepAt(cn, id, "Start"), check = StepAt(cn, id, "Check");

            // Static Load and instance Open read the same step data.
            BPMProcStep step = BPMProcStep.Load(cn, check);
            Assert.Equal(new object[] { check, "Check", "alice" }, new object[] { step.StepID, step.NodeName, step.OwnerAccount });
            BPMProcStep first = new BPMProcStep();
            first.Open(cn, start);
            Assert.Equal("Start", first.NodeName);
            Assert.Equal("Start", Assert.Single(BPMProcStep.LoadPrevSteps(cn, check)).NodeName);
            Assert.Equal("Start", Assert.Single(step.LoadPrevSteps(cn)).NodeName);
            Assert.Equal("Check", Assert.Single(first.LoadNextSteps(cn)).NodeName);
            // Check has no next step because Sign has not been created yet.
            Assert.Empty(BPMProcStep.LoadNextSteps(cn, check));

            // For this freshly posted step, consign and share users are each just the owner.
            Assert.Equal("alice", Assert.Single(step.GetConsignUsers(cn)).Account);
            Assert.Equal("alice", Assert.Single(BPMProcStep.GetConsignUsers(cn, check)).Account);
            Assert.Equal("alice", Assert.Single(BPMProcStep.GetShareUsers(cn, check)).Account);
            NodePermision perm;
            StepProcessPermision processPerm;
            // The node permissions come from the definition, Read and Check, and GetProcessInfo
            // reports the same value for the step.
            BPMProcStep.GetStepPermision(cn, check, out perm, out processPerm);
            Assert.Equal(NodePermision.Read | NodePermision.Check, perm);
            Assert.Equal(perm, BPMProcess.GetProcessInfo(cn, check).NodePermision);
            // CanProcess is true only for an open step seen by its owner: the handled Start step
            // and another account both get false.
            Assert.True(BPMProcStep.CanProcess(cn, check));
            Assert.False(BPMProcStep.CanProcess(cn, start));
            BPMConnection bob = StandIn.Connect("bob");
            Assert.False(BPMProcStep.CanProcess(bob, check));
            bob.Close();
            Assert.Equal("Start", Assert.Single(BPMProcStep.GetRecedableToSteps(cn, check)).NodeName);
            // No direct send target exists until the step has been receded to; the recede test
            // below shows one appearing.
            Assert.Empty(BPMProcStep.GetDirectSendTargetSteps(cn, check));
            string fileid, spriteid;
            // The related sprite is the process path and the node name of the step.
            BPMProcStep.GetRelatedSprite(cn, check, out fileid, out spriteid);
            Assert.Equal(new[] { path, "Check" }, new[] { fileid, spriteid });

            Assert.Equal("read.aspx", BPMProcess.GetTaskReadForm(cn, id));
            Assert.Equal("read.mobile", BPMProcess.GetTaskReadFormMobile(cn, id));
            Assert.Equal("Orders", Assert.Single(BPMProcess.GetFormData(cn, check).Tables).TableName);
            Assert.Equal("Requests", Assert.Single(BPMProcess.GetFormDataForRead(cn, id).Tables).TableName);
            NodeItemCollection nodes;
            LinkItemCollection links;
            // The trace holds only created steps and the one link between them, not the whole
            // definition.
            BPMProcess.GetTaskTraceInfo(cn, id, out nodes, out links);
            Assert.Equal(new[] { "Start", "Check" }, Names(nodes, n => n.NodeName));
            LinkItem link = Assert.Single(links);
            Assert.Equal(new[] { "Start", "Check" }, new[] { link.FromNodeName, link.ToNodeName });
            cn.Close();
        }

        [Fact]
        public void ProcessingAStepOpensStepsAlongTheLinksAndChangesOwners()
        {
            BPMConnection cn = StandIn.Connect("alice");
            int id = PostTask(cn);
            // Approve returns the task; each approval handles the step and opens a step on the
            // next node along the link, so the End step must be approved too.
            Assert.Equal(id, BPMProcStep.Approve(cn, StepAt(cn, id, "Check"), "fine").TaskID);
            Assert.Equal(id, BPMProcStep.Approve(cn, StepAt(cn, id, "Sign"), "signed", false).TaskID);
            int end = StepAt(cn, id, "End");
            Assert.Equal(id, BPMProcStep.Approve(cn, end).TaskID);
            BPMStepCollection steps = BPMTask.GetAllSteps(cn, id);
            Assert.Equal(new[] { "Start", "Check", "Sign", "End" }, Names(steps, s => s.NodeName));
            Assert.All(steps, s => Assert.Equal("alice", s.HandlerAccount));
            Assert.Empty(BPMTask.GetUnFinishedHumanSteps(cn, id));
            // Approving a step that is already handled is refused.
            Assert.Contains("already processed", Assert.Throws<BPMException>(() => BPMProcStep.Approve(cn, end)).Message);

            id = PostTask(cn);
            int start = StepAt(cn, id, "Start"), check = StepAt(cn, id, "Check");
            // The step id is packed into the first field of the Guid with zeros elsewhere; this is
            // how ClickToProcess is told the step, and its comment is recorded against Check.
            Guid item = new Guid(check, 0, 0, new byte[8]);
            Assert.Equal(id, BPMTask.ClickToProcess(cn, item, "clicked").TaskID);
            // Transfer takes a full name and returns the new owner, whose account is the last part
            // of that name; the step keeps the full name as its owner.
            Assert.Equal("bob", BPMProcStep.Transfer(cn, check, "/Org/bob", "to bob").Account);
            Assert.Equal("/Org/bob", BPMProcStep.Load(cn, check).OwnerFullName);
            Assert.Equal("/Org/carol", BPMProcStep.AssignOwner(cn, check, "/Org/carol", "to carol"));
            // HandOverStep succeeds only when the from-account is the current owner. The second
            // call names the previous owner, so it returns false, changes nothing and records no
            // comment.
            Assert.True(BPMProcStep.HandOverStep(cn, check, "carol", "/Org/alice", "back"));
            Assert.False(BPMProcStep.HandOverStep(cn, check, "carol", "/Org/bob", null));
            Assert.Equal("alice", BPMProcStep.Load(cn, check).OwnerAccount);

            // Receding to Start opens a new Start step owned by the poster and marks Check as
            // handled by the poster.
            BPMProcStep receded = Assert.Single(BPMProcStep.RecedeBack(cn, check, new[] { start }, "recede"));
            Assert.Equal(new object[] { "Start", "alice" }, new object[] { receded.NodeName, receded.OwnerAccount });
            Assert.Equal("alice", BPMProcStep.Load(cn, check).HandlerAccount);
            // The receded step's direct send target is the step it was receded from.
            Assert.Equal(check, Assert.Single(BPMProcStep.GetDirectSendTargetSteps(cn, receded.StepID)).StepID);
            // With no account list, Remind reaches the step's owner; a list reaches those accounts
            // in the given order.
            Assert.Equal("alice", Assert.Single(BPMProcStep.Remind(cn, receded.StepID, null, "hurry")).Account);
            BPMObjectNameCollection uids = new BPMObjectNameCollection { "bob", "carol" };
            Assert.Equal(new[] { "bob", "carol" }, Names(BPMProcStep.Remind(cn, receded.StepID, uids, "both"), u => u.Account));

            CommentItemCollection comments = BPMTask.GetComments(cn, id);
            // Comments come back in the order of the actions; the failed handover added none.
            Assert.Equal(new[] { "clicked", "to bob", "to carol", "back", "recede", "hurry", "both" }, Names(comments, c => c.Comment));
            Assert.Equal(check, comments[0].StepID);
            // PickBack without a step id brings the task back to Check as the only open human
            // step.
            BPMTask.PickBack(cn, id, null);
            Assert.Equal("Check", Assert.Single(BPMTask.GetUnFinishedHumanSteps(cn, id)).NodeName);
            cn.Close();
        }

        [Fact]
        public void ActingOnATaskChecksPermisionsOpensStepsChangesOwnersAndRecordsComments()
        {
            BPMConnection cn = StandIn.Connect("alice");
            int id = PostTask(cn);
            int start = StepAt(cn, id, "Start"), check = StepAt(cn, id, "Check");
            // A step id checks against that step's node permissions; -1 checks with no step, and
            // the message names the permission asked for in both outcomes.
            Assert.True(BPMTask.TaskOptPermCheck(cn, id, check, NodePermision.Read));
            string message;
            Assert.False(BPMTask.TaskOptPermCheck(cn, id, -1, NodePermision.Attach, out message));
            Assert.Contains("Attach", message);
            Assert.True(BPMTask.TaskOptPermCheck(cn, id, -1, NodePermision.Check, out message));
            Assert.Contains("Check", message);
            // One result per permission, in order; Erase is false because Check grants only Read
            // and Check.
            Assert.Equal(new[] { true, false, true },
                BPMTask.TaskOptPermCheckExt(cn, id, check, new[] { NodePermision.Read, NodePermision.Erase, NodePermision.Check }));

            // An unknown node name is refused, and Repair fails as a whole when any name is
            // unknown: Check stays the only open step and no comment is kept.
            Assert.Contains("has no node", Assert.Throws<BPMException>(() => BPMTask.Jump(cn, id, check, new[] { check }, "Sgn", "typo")).Message);
            Assert.Contains("has no node", Assert.Throws<BPMException>(() => BPMTask.Repair(cn, id, new[] { check }, new BPMObjectNameCollection { "Sign", "Sgn" }, "typo")).Message);
            Assert.Equal(new[] { check }, OpenStepIDs(cn, id));
            // Jump closes the given step, handled by the caller, and opens a step on the named
            // node.
            BPMProcStep sign = BPMTask.Jump(cn, id, check, new[] { check }, "Sign", "jump");
            Assert.Equal("Sign", sign.NodeName);
            Assert.Equal("alice", BPMProcStep.Load(cn, check).HandlerAccount);
            Assert.Equal("Check", Assert.Single(BPMTask.Repair(cn, id, new[] { sign.StepID }, new BPMObjectNameCollection { "Check" }, "repair")).NodeName);
            // ReActive reopens the same Start step id and clears its handler.
            Assert.Equal(start, Assert.Single(BPMTask.ReActive(cn, id, new[] { start }, "reactive")).StepID);
            Assert.Null(BPMProcStep.Load(cn, start).HandlerAccount);
            // The handover request moves the poster's steps to the named account, which
            // HandOverTask then passes on; the returned steps all carry the new full name.
            BPMTask.HandOverRequest(cn, id, "alice", "/Org/erin", "hand over request");
            BPMStepCollection handed = BPMTask.HandOverTask(cn, id, "erin", "/Org/frank", "hand over task");
            Assert.Equal(new[] { "Start", "Check" }, Names(handed, s => s.NodeName));
            Assert.All(handed, s => Assert.Equal("/Org/frank", s.OwnerFullName));
            BPMTask.ResetPermision(cn, id);

            // Only the successful actions appear; the refused Jump and Repair left no comments.
            Assert.Equal(new[] { "jump", "repair", "reactive", "hand over request", "hand over task" },
                Names(BPMTask.GetComments(cn, id), c => c.Comment));
            cn.Close();
        }

        private static int[] OpenStepIDs(BPMConnection cn, int taskid)
        {
            // Ids come in the order the server lists the unfinished human steps.
            return BPMTask.GetUnFinishedHumanSteps(cn, taskid).Select(s => s.StepID).ToArray();
        }

        [Fact]
        public void DeletedEndedAndHeldTasksCantBeProcessedUntilContinued()
        {
            BPMConnection cn = StandIn.Connect("alice");
            // Reject and Abort each end a fresh task; afterwards its open step is closed and
            // approving it is refused as already processed.
            foreach (Action<int> end in new Action<int>[] { i => BPMTask.Reject(cn, i), i => BPMTask.Abort(cn, i, "abort") })
            {
                int ended = PostTask(cn);
                int open = StepAt(cn, ended, "Check");
                end(ended);
                Assert.Empty(OpenStepIDs(cn, ended));
                Assert.False(BPMProcStep.CanProcess(cn, open));
                Assert.Contains("already processed", Assert.Throws<BPMException>(() => BPMProcStep.Approve(cn, open)).Message);
            }

            int id = PostTask(cn), id2 = PostTask(cn);
            int check = StepAt(cn, id, "Check"), check2 = StepAt(cn, id2, "Check");
            BPMConnection bob = StandIn.Connect("bob");
            // A step can be approved only by its owner, and the refusal names the owner.
            Assert.Contains("owned by alice", Assert.Throws<BPMException>(() => BPMProcStep.Approve(bob, check)).Message);
            bob.Close();
            // Both a paused and a stopped task refuse step actions with the same message, receding
            // included; Continue lifts the pause and Restart lifts the stop.
            BPMTask.Pause(cn, new[] { id });
            BPMTask.Stop(cn, new[] { id2 });
            Assert.False(BPMProcStep.CanProcess(cn, check2));
            Assert.Contains("paused or stopped", Assert.Throws<BPMException>(() => BPMProcStep.Approve(cn, check)).Message);
            Assert.Contains("paused or stopped", Assert.Throws<BPMException>(() => BPMProcStep.RecedeBack(cn, check, new[] { StepAt(cn, id, "Start") }, null)).Message);
            BPMTask.Continue(cn, id);
            BPMTask.Restart(cn, new[] { id2 });
            Assert.True(BPMProcStep.CanProcess(cn, check2));
            Assert.Equal(id, BPMProcStep.Approve(cn, check).TaskID);

            // Deleting a task removes its steps too, and each lookup names the id in its message.
            BPMTask.Delete(cn, id, "delete");
            Assert.Equal("Task " + id + " doesn't exist.", Assert.Throws<BPMException>(() => BPMTask.Load(cn, id)).Message);
            Assert.Equal("Step " + check + " doesn't exist.", Assert.Throws<BPMException>(() => BPMProcStep.Load(cn, check)).Message);
            cn.Close();
        }

        [Fact]
        public void StepActionsOpenCloseAndHandOverTheStepsThatLaterRequestsSee()
        {
            BPMConnection cn = StandIn.Connect("alice");
            int id = PostTask(cn);
            int start = StepAt(cn, id, "Start"), check = StepAt(cn, id, "Check");
            // Picking back to Start opens a new Start step owned by the poster, and it is then the
            // task's only open step.
            BPMProcStep picked = BPMTask.PickBack(cn, id, start, null);
            Assert.Equal(new[] { "Start", "alice" }, new[] { picked.NodeName, picked.OwnerAccount });
            Assert.Equal(new[] { picked.StepID }, OpenStepIDs(cn, id));
            // The picked-back step can be receded only to the original Start step.
            Assert.Equal(new[] { start }, BPMProcStep.GetRecedableToSteps(cn, picked.StepID).Select(s => s.StepID));
            BPMTask.ClickToProcess(cn, new Guid(picked.StepID, 0, 0, new byte[8]), "clicked");
            Assert.Equal("Check", Assert.Single(BPMTask.GetUnFinishedHumanSteps(cn, id)).NodeName);
            // Without a step id, PickBack again opens Start.
            picked = BPMTask.PickBack(cn, id, "pickback");
            Assert.Equal("Start", picked.NodeName);
            Assert.Equal(new[] { picked.StepID }, OpenStepIDs(cn, id));

            BPMConnection bob = StandIn.Connect("bob");
            // Picking up a shared step returns its id and lets the second account process it;
            // putting it back returns ownership to the poster.
            Assert.Equal(picked.StepID, BPMProcStep.PickupShareStep(bob, picked.StepID));
            Assert.True(BPMProcStep.CanProcess(bob, picked.StepID));
            BPMProcStep.PutbackShareStep(bob, picked.StepID);
            Assert.Equal("alice", BPMProcStep.Load(cn, picked.StepID).OwnerAccount);

            BPMProcStep receded = Assert.Single(BPMProcStep.RecedeBack(cn, picked.StepID, new[] { check }, null));
            // DirectSend from the receded step sends the task back to the step it came from, so a
            // new Start step owned by the poster opens.
            BPMProcStep sent = Assert.Single(BPMProcStep.DirectSend(cn, receded.StepID));
            Assert.Equal(new[] { "Start", "alice" }, new[] { sent.NodeName, sent.OwnerAccount });
            Assert.Equal(new[] { sent.StepID }, OpenStepIDs(cn, id));
            Assert.Equal(new[] { BPMTask.PickBack(cn, id, null).StepID }, OpenStepIDs(cn, id));

            // PickBackRestart opens Start owned by the caller; RecedeRestart returns it to the
            // poster and reports that account.
            BPMProcStep restarted = BPMTask.PickBackRestart(bob, id, null);
            Assert.Equal(new[] { "Start", "bob" }, new[] { restarted.NodeName, restarted.OwnerAccount });
            Assert.Equal(new[] { restarted.StepID }, OpenStepIDs(cn, id));
            Assert.Equal("alice", BPMTask.RecedeRestart(bob, id).Account);
            BPMProcStep again = Assert.Single(BPMTask.GetUnFinishedHumanSteps(cn, id));
            Assert.Equal(new[] { "Start", "alice" }, new[] { again.NodeName, again.OwnerAccount });
            bob.Close();
            cn.Close();
        }

        [Fact]
        public void PublishingGrantsReadAndInvitationsAddStepsThatCancelsRemove()
        {
            BPMConnection cn = StandIn.Connect("alice");
            int id = PostTask(cn);
            int check = StepAt(cn, id, "Check");
            // After the transfer, the poster and the new owner can read the task, as can those
            // given by full name or SID to Public and PublicExt; an account with no part in the
            // task can't.
            BPMProcStep.Transfer(cn, check, "/Org/bob", null);
            BPMTask.Public(cn, id, "/Org/dave");
            BPMTask.PublicExt(cn, id, SIDType.Account, "S_AC_erin");
            foreach (string reader in new[] { "alice", "bob", "dave", "erin" })
                Assert.True(SecurityManager.CheckTaskAccessPermision(cn, id, BPMPermision.Read, reader));
            Assert.False(SecurityManager.CheckTaskAccessPermision(cn, id, BPMPermision.Read, "frank"));

            // Each invitation and each inform adds one step owned by the named account, listed
            // after the existing steps.
            BPMTask.InviteIndicate(cn, id, new BPMObjectNameCollection { "/Org/gina" }, "indicate");
            BPMTask.Inform(cn, id, new BPMObjectNameCollection { "/Org/hank" }, "inform");
            BPMStepCollection steps = BPMTask.GetAllSteps(cn, id);
            Assert.Equal(new[] { "alice", "bob", "gina", "hank" }, Names(steps, s => s.OwnerAccount));
            BPMConnection hank = StandIn.Connect("hank");
            // The informed account approves its step, leaving Check and the invitation step open.
            BPMProcStep.Approve(hank, steps[3].StepID, "seen");
            hank.Close();
            Assert.Equal(new[] { check, steps[2].StepID }, OpenStepIDs(cn, id));
            // Each cancel must match the kind of step: CancelInform on the invitation step and
            // CancelInviteIndicate on Check are refused.
            Assert.Throws<BPMException>(() => BPMTask.CancelInform(cn, steps[2].StepID));
            Assert.Throws<BPMException>(() => BPMTask.CancelInviteIndicate(cn, check));
            // The matching cancels remove both added steps, including the approved one, leaving
            // only Start and Check.
            BPMTask.CancelInviteIndicate(cn, steps[2].StepID);
            BPMTask.CancelInform(cn, steps[3].StepID);
            Assert.Equal(new[] { "Start", "Check" }, Names(BPMTask.GetAllSteps(cn, id), s => s.NodeName));
            cn.Close();
        }

        [Fact]
        public void DraftsAreNamedOpenedAndDeletedAndAttachmentsListTheirFolder()
        {
            BPMConnection cn = StandIn.Connect("alice");
            Guid guid = Guid.NewGuid();
            // A new Guid names a draft that doesn't exist yet, so this first call creates it; the
            // second call renames it.
            TaskManager.UpdateDraftName(cn, guid, "My draft");
            BPMDraft draft = new BPMDraft();
            draft.Open(cn, guid);
            Assert.Equal(guid, draft.DraftGuid);
            Assert.Equal("My draft", draft.Name);
            TaskManager.UpdateDraftName(cn, guid, "Renamed");
            draft.Open(cn, guid);
            Assert.Equal("Renamed", draft.Name);
            TaskManager.DeleteDraft(cn, guid);
            Assert.Contains("doesn't exist", Assert.Throws<BPMException>(() => draft.Open(cn, guid)).Message);

            // A unique temporary folder, removed in the finally block whether or not the asserts
            // pass.
            string store = Path.Combine(Path.GetTempPath(), StandIn.Unique("attach"));
            try
            {
                int id = PostTask(cn);
                // The attachment folder is the store joined with the draft Guid or the task id; a
                // folder that doesn't exist yet lists no attachments.
                string draftPath = AttachManager.GetAttachmentPath(cn, guid, store);
                string taskPath = AttachManager.GetAttachmentPath(cn, id, store);
                Assert.Equal(Path.Combine(store, guid.ToString()), draftPath);
                Assert.Equal(Path.Combine(store, id.ToString()), taskPath);
                Assert.Empty(AttachManager.GetAttachments(cn, id, store));
                Directory.CreateDirectory(draftPath);
                Directory.CreateDirectory(taskPath);
                File.WriteAllText(Path.Combine(draftPath, "b.txt"), "b");
                File.WriteAllText(Path.Combine(draftPath, "a.doc"), "a");
                File.WriteAllText(Path.Combine(taskPath, "c.pdf"), "c");
                // Files come back as bare names in name order, not in the order they were written.
                Assert.Equal(new[] { "a.doc", "b.txt" }, AttachManager.GetAttachments(cn, guid, store).ToArray());
                Assert.Equal("c.pdf", Assert.Single(AttachManager.GetAttachments(cn, id, store)));
            }
            finally
            {
                if (Directory.Exists(store))
                    Directory.Delete(store, true);
            }
            cn.Close();
        }

        [Fact]
        public void AMissingTaskOrStepOrAnUnreadablePostIsRefusedWithAMessage()
        {
            BPMConnection cn = StandIn.Connect("alice");
            // int.MaxValue is an id no posted task or step reaches in these tests.
            int missing = int.MaxValue;
            Assert.Equal("Task " + missing + " doesn't exist.", Assert.Throws<BPMException>(() => BPMTask.Load(cn, missing)).Message);
            Assert.Equal("Step " + missing + " doesn't exist.", Assert.Throws<BPMException>(() => BPMProcStep.Approve(cn, missing)).Message);
            // A batch Pause fails when any id in it is missing.
            Assert.Contains("doesn't exist", Assert.Throws<BPMException>(() => BPMTask.Pause(cn, new[] { missing })).Message);
            Assert.Contains("no ProcessName", Assert.Throws<BPMException>(() => BPMProcess.Post(cn, "<Post/>")).Message);
            int id = PostTask(cn);
            int other = StepAt(cn, PostTask(cn), "Start");
            // ReActive refuses a step that belongs to another task.
            Assert.Contains("isn't a step of task", Assert.Throws<BPMException>(() => BPMTask.ReActive(cn, id, new[] { other }, null)).Message);
            cn.Close();
        }
    }
}
