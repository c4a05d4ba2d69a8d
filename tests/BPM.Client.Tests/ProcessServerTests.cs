/*
 * Saves definitions built by Leave over connections from StandIn.Connect and checks the version
 * rules of Save and SaveAsNewVersion. It then checks the static BPMProcess queries that take a
 * process name and version. Two tests store Leave("Old") and then Leave("New"), which become
 * versions 1.0 and 2.0. The start node's table name in each answer therefore shows which version
 * it came from. A name never saved, or a version not stored, makes the queries throw BPMException.
 */
using System;
using System.Linq;
using BPM.Client;
using BPM.Client.TaskTrace;
using Xunit;

namespace BPM.Client.Tests
{
    /// <summary>
    /// Process definitions on the stand-in: saving and loading them, and the runtime queries that
    /// name a process.
    /// </summary>
    public class ProcessServerTests
    {
        private static readonly Version V1 = new Version(1, 0);
        private static readonly Version V2 = new Version(2, 0);

        /// <summary>
        /// Start -> Approve -> Archive -> End, and an Orphan activity no link leads to. Approve keeps
        /// an activity's default permission (Read, Write, Erase); Archive may only read.
        /// </summary>
        private static BPMProcess Leave(string table)
        {
            BPMProcess process = new BPMProcess();
            StartNode start = new StartNode { Name = "Start" };
            // This table name is what tells stored versions apart: form data and table identities
            // report it back.
            start.ControlDataSet.Tables.Add(new FlowDataTable { DataSourceName = "Default", TableName = table });
            process.Nodes.Add(start);
            process.Nodes.Add(new ActivityNode { Name = "Approve" });
            process.Nodes.Add(new ActivityNode { Name = "Archive", Permision = NodePermision.Read });
            process.Nodes.Add(new ActivityNode { Name = "Orphan" });
            process.Nodes.Add(new EndNode { Name = "End" });
            // Orphan gets no link, so forecast steps, which follow links, skip it. The permission
            // query lists it all the same.
            foreach (string[] link in new[] { new[] { "Start", "Approve" }, new[] { "Approve", "Archive" }, new[] { "Archive", "End" } })
                process.Links.Add(new Link { FromNodeName = link[0], ToNodeName = link[1] });
            process.GlobalTableIdentitys.Add("Default", table);
            return process;
        }

        [Fact]
        public void SaveSaveAsNewVersionAndLoadKeepNameAndVersion()
        {
            BPMConnection cn = StandIn.Connect("alice");
            string path = StandIn.Unique("Leave");
            BPMProcess process = Leave("T1");

            // Saving with an explicit version sets both Name and Version on the object.
            process.Save(cn, path, new Version(3, 1), false);
            Assert.Equal(path, process.Name);
            Assert.Equal(new Version(3, 1), process.Version);
            // A new version takes the next major number above the current one: 3.1 becomes 4.0,
            // and then 5.0.
            process.SaveAsNewVersion(cn, path, false);
            Assert.Equal(new Version(4, 0), process.Version);
            process.SaveAsNewVersion(cn, path, false);
            Assert.Equal(new Version(5, 0), process.Version);

            // With overwrite false, an existing version is refused with exactly this message. With
            // true, the call below replaces 3.1 in place.
            BPMException refused = Assert.Throws<BPMException>(() => process.Save(cn, path, new Version(3, 1), false));
            Assert.Equal("Process " + path + " version 3.1 already exists.", refused.Message);
            process.Save(cn, path, new Version(3, 1), true);

            BPMProcess loaded = new BPMProcess();
            loaded.Load(cn, path, new Version(3, 1));
            Assert.Equal(path, loaded.Name);
            Assert.Equal(new Version(3, 1), loaded.Version);
            Assert.Equal(new[] { "Start", "Approve", "Archive", "Orphan", "End" }, loaded.Nodes.Select(n => n.Name));
            Assert.Equal(3, loaded.Links.Count);
            // A null version loads the highest stored version, 5.0, not the one saved last, which
            // was 3.1.
            loaded.Load(cn, path, null);
            Assert.Equal(new Version(5, 0), loaded.Version);
            Assert.Equal(3, loaded.Links.Count);
            cn.Close();
        }

        [Fact]
        public void RuntimeQueriesAnswerFromTheStoredDefinition()
        {
            BPMConnection cn = StandIn.Connect("bob");
            string name = StandIn.Unique("Trip");
            Leave("Old").SaveAsNewVersion(cn, name, false);
            Leave("New").SaveAsNewVersion(cn, name, false);

            // Write matches Approve and Orphan, which keep the default Read, Write and Erase.
            // Archive may only read, and Start answers only the Edit|Check query.
            Assert.Equal(new[] { "Approve", "Orphan" }, BPMProcess.GetRuntimeActivityStepNames(cn, name, V2, NodePermision.Write).ToArray());
            Assert.Equal(new[] { "Start" }, BPMProcess.GetRuntimeActivityStepNames(cn, name, V2, NodePermision.Edit | NodePermision.Check).ToArray());
            Assert.Equal(new[] { "Approve", "Archive", "Orphan" }, BPMProcess.GetRuntimeActivityStepNames(cn, name, V2, NodePermision.Read).ToArray());

            // Without a version the latest, 2.0, answers, so its table "New" comes back; asking
            // for V1 gives "Old".
            Assert.Equal("New", Assert.Single(BPMProcess.GetProcessGlobalTableIdentitys(cn, name)).TableName);
            Assert.Equal("Old", Assert.Single(BPMProcess.GetProcessGlobalTableIdentitys(cn, name, V1)).TableName);
            Assert.Equal("Start", BPMProcess.GetStartNodeName(cn, name, V1));

            Assert.Empty(BPMProcess.GetMessageGroups(cn, name, V1));
            MessageGroupCollection groups = new MessageGroupCollection { new MessageGroup { Name = "Managers" } };
            EventCollection events = new EventCollection { new Event { Name = "OnApproved" } };
            // Properties are set on version 1.0 only, so version 2.0 still has no events.
            BPMProcess.SetProcessProperty(cn, name, V1, new ProcessProperty(), groups, events);
            Assert.Equal("Managers", Assert.Single(BPMProcess.GetMessageGroups(cn, name, V1)).Name);
            Assert.Equal("OnApproved", Assert.Single(BPMProcess.GetEvents(cn, name, V1)).Name);
            Assert.Empty(BPMProcess.GetEvents(cn, name, V2));

            Assert.Equal("Old", Assert.Single(BPMProcess.GetFormData(cn, name, V1, "bob").Tables).TableName);
            // Form data comes from the start node's tables in the version asked for.
            Assert.Equal("New", Assert.Single(BPMProcess.GetFormData(cn, name, V2, "bob", 7).Tables).TableName);

            NodeItemCollection nodes;
            LinkItemCollection links;
            BPMProcess.GetTaskTraceInfo(cn, name, V1, out nodes, out links);
            Assert.Equal(5, nodes.Count);
            // Links keep their stored order, so index 1 is the link from Approve to Archive.
            Assert.Equal("Archive", links[1].ToNodeName);
            string fileid;
            BPMProcess.GetKMInfo(cn, name, V2, out fileid, out nodes, out links);
            // The file id is the process name and the version joined by a slash.
            Assert.Equal(name + "/2.0", fileid);
            Assert.Equal("End", nodes[4].NodeName);
            Assert.Equal(3, links.Count);

            BPMStepCollection steps = BPMProcess.GetForecastSteps(cn, name, V1, "bob", "<Data/>");
            // Forecast steps follow the links out of Start and leave out Start and End. Orphan is
            // absent because no link reaches it, and each step carries the account passed in.
            Assert.Equal(new[] { "Approve", "Archive" }, steps.Select(x => x.NodeName));
            Assert.All(steps, x => Assert.Equal("bob", x.OwnerAccount));
            cn.Close();
        }

        [Fact]
        public void AQueryForANeverSavedProcessIsRefused()
        {
            BPMConnection cn = StandIn.Connect("carol");
            string name = StandIn.Unique("Missing");
            // The refusal message names the process.
            Assert.Equal("No process named " + name + " is stored.",
                Assert.Throws<BPMException>(() => BPMProcess.GetStartNodeName(cn, name, null)).Message);
            Assert.Throws<BPMException>(() => BPMProcess.GetForecastSteps(cn, name, V1, "carol", ""));
            Assert.Throws<BPMException>(() => BPMProcess.GetProcessProperty(cn, name, V1));
            Assert.Throws<BPMException>(() => BPMProcess.SaveMobileFormSetting(cn, name, V1, new MobileFormSetting()));
            Assert.Throws<BPMException>(() => BPMProcess.GetMobileFormSetting(cn, name, V1));
            Assert.Throws<BPMException>(() => BPMProcess.GetPostInfo(cn, name, V1, "carol"));
            // Afterwards only version 1.0 is stored, so a 2.0 query is still refused while a 1.0
            // query succeeds.
            Leave("T").SaveAsNewVersion(cn, name, false);
            Assert.Throws<BPMException>(() => BPMProcess.GetEvents(cn, name, V2));
            Assert.Equal("Start", BPMProcess.GetStartNodeName(cn, name, V1));
            cn.Close();
        }
    }
}
