/*
 * Round-trips a process through a file and through a stream; the process holds one node of each of
 * 24 classes, chained by 23 links. BuildProcess fills the nodes and the process with distinctive
 * values, Save writes them, and Load reads them into a new BPMProcess. AssertSame checks a handful
 * of fields by hand. It then saves both processes again with Bytes and requires equal bytes, so
 * any field lost on write or on read shows up as a difference.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using BPM.Client;
using Xunit;

namespace BPM.Client.Tests
{
    public class ProcessFileTests
    {
        [Fact]
        public void ProcessWrittenToAFileOrStreamReadsBackWithEveryNodeClassFieldAndLink()
        {
            BPMProcess process = BuildProcess();
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bpm");
            try
            {
                // With true, Save may replace an existing file. With false, the same path is now
                // present, so Save throws IOException.
                process.Save(file, true);
                Assert.Throws<IOException>(() => process.Save(file, false));
                BPMProcess fromFile = new BPMProcess();
                fromFile.Load(file);
                AssertSame(process, fromFile);
            }
            finally
            {
                // The delete sits in finally so that a failed assertion still leaves no file in
                // the temp folder.
                File.Delete(file);
            }

            BPMProcess fromStream = new BPMProcess();
            // Bytes returns the saved form as an array. A MemoryStream over it starts at position
            // 0, so Load reads from the beginning.
            fromStream.Load(new MemoryStream(Bytes(process)));
            AssertSame(process, fromStream);
        }

        private static void AssertSame(BPMProcess expected, BPMProcess actual)
        {
            // Name and version are compared with the values BuildProcess sets, not with those of
            // expected.
            Assert.Equal("Purchase", actual.Name);
            Assert.Equal(new Version(2, 3), actual.Version);
            // Each entry pairs class name and node name, such as "ConditionNode3", so the order,
            // class and name of every node must survive the round trip.
            Assert.Equal(expected.Nodes.Select(n => n.GetType().Name + ":" + n.Name), actual.Nodes.Select(n => n.GetType().Name + ":" + n.Name));
            Assert.Equal(expected.Links.Select(l => l.FromNodeName + ">" + l.ToNodeName), actual.Links.Select(l => l.FromNodeName + ">" + l.ToNodeName));
            // Index 1 is the approve activity, 3 the condition node and 16 the file adapter,
            // following the order of BuildProcess's array.
            ActivityNode approve = (ActivityNode)actual.Nodes[1];
            Assert.Equal(NoParticipantsAction.Pend, approve.NoParticipantsAction);
            Assert.Equal("S_manager", approve.Participants[0].SParam1);
            Assert.Equal(SystemLinkType.CustomerAhead, approve.SystemLinks.Single().LinkType);
            Assert.Equal("Price", approve.ControlDataSet.Tables[0].Columns[1].ColumnName);
            Assert.Equal("amount > 100", ((ConditionNode)actual.Nodes[3]).Express);
            Assert.Equal(new[] { "Scan" }, ((FileAdapterNode)actual.Nodes[16]).AttachmentFields);
            Assert.Equal("Done", actual.Events.Single().Name);
            // Every other field: the copy writes the same bytes as the original.
            Assert.Equal(Bytes(expected), Bytes(actual));
        }

        /// <summary>
        /// ToArray copies everything written whatever the stream position, so no rewind is needed.
        /// AssertSame saves both processes through this method, so equal bytes also need Save to
        /// produce the same output for equal content.
        /// </summary>
        internal static byte[] Bytes(BPMProcess process)
        {
            MemoryStream stream = new MemoryStream();
            process.Save(stream);
            return stream.ToArray();
        }

        /// <summary>
        /// Builds a one-table dataset in data source HR with every column flag set and every map
        /// name prefixed. For example, DataSet("Order", "Item", "Price") gives table Order mapped
        /// to M_Order, with columns Item and Price mapped to C_Item and C_Price; AssertSame reads
        /// Price as column 1.
        /// </summary>
        internal static FlowDataSet DataSet(string table, params string[] columns)
        {
            FlowDataTable t = new FlowDataTable { DataSourceName = "HR", TableName = table, AllowAddRecord = true, Filter = "ID>0", MapTo = "M_" + table, CreateRecordType = "Once" };
            foreach (string column in columns)
                t.Columns.Add(new FlowDataColumn { ColumnName = column, DataType = "String", DefaultValue = "0", SaveValue = "1", AllowRead = true, AllowWrite = true, ShowSpoor = true, AllowExport = true, MapTo = "C_" + column });
            FlowDataSet set = new FlowDataSet();
            set.Tables.Add(t);
            return set;
        }

        private static BPMProcess BuildProcess()
        {
            // ModuleVersionId is random but set only once, so both saves in AssertSame write the
            // same value.
            BPMProcess process = new BPMProcess { Name = "Purchase", Version = new Version(2, 3), Active = false, ModuleVersionId = Guid.NewGuid() };
            StartNode start = new StartNode { PersistParams = "p=1", Form = "Start.aspx", MobileForm = "m.aspx", BizType = "Buy", BizTypeInheri = false, RecedeBackGroup = "G", PickBackUnProcessedStepOnly = false, ControlDataSet = DataSet("Order", "Item", "Price") };
            start.SystemLinks.Add(new SystemLink(SystemLinkType.FlowEnd, NodePermision.Read));
            start.RecedeBackExtGroups.Add("G2");
            start.MessageItems.Add(new BPM.Client.Notify.MessageItem { Inheri = false });
            start.Rules.Add(new Rule { Name = "R1" });
            start.Events.Add(new Event { Name = "OnStart" });
            ActivityNode approve = new ActivityNode { NoParticipantsAction = NoParticipantsAction.Pend, JumpIfProcessed = true, JumpIfSameOwnerWithInitiator = true, JumpIfSameOwnerWithPrevStep = true, ControlDataSet = DataSet("Order", "Item", "Price"), InitCreateRecordSet = DataSet("Log", "At") };
            approve.Participants.Add(new Participant { SParam1 = "S_manager", DisplayString = "Manager", CodeBlock = new CodeBlock("return 1;", true) });
            approve.SystemLinks.Add(new SystemLink(SystemLinkType.CustomerAhead, NodePermision.Write));
            // The order of this array fixes the indexes used below and in AssertSame: 0 start, 1
            // approve, 7 notify, 11 DLL plugin, 14 call interface, 16 file adapter.
            ProcessNode[] nodes =
            {
                start, approve, new EndNode(),
                new ConditionNode { Express = "amount > 100", ExpressMean = "big" },
                new ConvergeNode(), new DivergeNode(), new JoinNode(),
                new NotifyNode(),
                new SnapshotNode { VersionDesc = "v<%=1%>" }, new SplitNode(),
                new SQLPluginNode { DataSourceName = "ERP", CommandText = "UPDATE T" },
                new DllPluginNode { DllName = "a.dll", TypeName = "T", MethodName = "M", MethodDefine = "void M()" },
                new DotNetPluginNode { DllName = "b.dll", TypeName = "U", MethodName = "N", MethodDefine = "int N()" },
                new WinDLLPluginNode(),
                new CallInterfaceNode { CallDataMap = DataSet("Call", "X") },
                new DBAdapterNode { ExportDataSet = DataSet("Export", "Y") },
                new FileAdapterNode { ServerName = "fs", Filter = "*.pdf", Prefix = "pre", Postfix = "post", Path = "/in", Overwrite = true },
                new OutNode { ExportDataSet = DataSet("Out", "Z") },
                new XMLAdapterNode { BySchema = false, ServerName = "xs", FileName = "f.xml", Path = "/x", Overwrite = true, ExportDataSet = DataSet("Xml", "W") },
                new DBTriggerNode { FieldName = "State", OP = "<>", Value = "1", Express = "e", View = DataSet("View", "V").Tables[0], DataSet = DataSet("Trig", "T") },
                new FileTriggerNode { MonitorFolder = "/watch", FileFilter = "*.xml", ArchiveAfterExecute = false, XmlDataSet = DataSet("File", "F") },
                new InNode { InterfaceName = "In", InDataSet = DataSet("InT", "I") },
                new InterfaceNode { InterfaceName = "Api", InterfaceDataSet = DataSet("Api", "A") },
                new TimeTriggerNode { ControlDataSet = DataSet("Timer", "C") },
            };
            ((FileAdapterNode)nodes[16]).AttachmentFields.Add("Scan");
            ((NotifyNode)nodes[7]).Recipients.Add(new Participant { SParam1 = "S_all" });
            ((DllPluginNode)nodes[11]).Params.Add(new BPMParamInfo { Name = "p" });
            ((CallInterfaceNode)nodes[14]).RemoteServers.Add(new BPMOutServer { Name = "remote" });
            // Gives each node a name built from its class and index, plus layout values that
            // differ per node. For example, i = 3 yields "ConditionNode3" at (30, 23), blue
            // component 3 and font size 12. Every node after the first is linked from the one
            // before, so 24 nodes give 23 links.
            for (int i = 0; i < nodes.Length; i++)
            {
                nodes[i].Name = nodes[i].GetType().Name + i;
                nodes[i].Description = "node " + i;
                nodes[i].CenterPoint = new Point(10 * i, 20 + i);
                nodes[i].BoundSize = new Size(40, 30);
                nodes[i].ForeColor = Color.FromArgb(255, 10, 20, i);
                nodes[i].Font = new Font(FontFamily.GenericSansSerif, 9f + i, FontStyle.Italic);
                nodes[i].Sprite = "{\"i\":" + i + "}";
                nodes[i].RelatiedSprite = "r" + i;
                process.Nodes.Add(nodes[i]);
                if (i > 0)
                    process.Links.Add(new Link { FromNodeName = nodes[i - 1].Name, ToNodeName = nodes[i].Name });
            }
            process.Events.Add(new Event { Name = "Done" });
            process.MessageGroups.Add(new MessageGroup { Name = "Mail" });
            // One table identity, data source HR with table Order, so the process-level
            // collections are written too.
            process.GlobalTableIdentitys.Add("HR", "Order");
            return process;
        }
    }
}
