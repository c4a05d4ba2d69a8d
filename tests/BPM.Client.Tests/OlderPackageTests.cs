/*
 * Feeds hand-built packages in older segment layouts to the current readers and checks how each
 * field is mapped or skipped. Every package ends with a "next" string after the node's data.
 * Reading that string back confirms the reader consumed exactly its own fields. The cases are the
 * version-1 no-participants bool in activities and decision steps, version-0 processes and
 * version-1 file adapters. The last case covers human nodes whose system links are either built
 * from a permission or read from the package, then filtered by the types the node supports.
 */
using System;
using System.Linq;
using BPM.Client;
using Xunit;

namespace BPM.Client.Tests
{
    public class OlderPackageTests
    {
        // An activity as packages before segment version 2 held it: the no-participants flag as a bool.
        private class V1ActivityNode : HumanProcessNode
        {
            /// <summary>
            /// Written as a bool in segment 1; the reader maps it to a NoParticipantsAction.
            /// </summary>
            public bool NoParticipants;

            public V1ActivityNode() : base(NodePermision.Read, FlowElementType.Activity) { }

            public override void Write(Package pkg)
            {
                base.Write(pkg);
                pkg.BeginSegment(1);
                pkg.Write(NoParticipants);
                // Read back into JumpIfProcessed, which the test expects to be true.
                pkg.Write(true);
                pkg.Write(false); // no TimeoutRule
                pkg.Write(false);
                pkg.Write(false);
                pkg.EndSegment();
                // These follow the closed segment; the "next" check shows the reader expects them
                // there.
                pkg.Write(new ParticipantCollection());
                pkg.Write(new ParticipantPolicy());
            }
        }

        private class LinkNode : HumanProcessNode
        {
            /// <summary>
            /// The link types this node reports as supported. Links of other types are not kept.
            /// </summary>
            private readonly SystemLinkType[] _supported;

            public LinkNode(params SystemLinkType[] supported) : base(NodePermision.None, FlowElementType.Activity)
            {
                _supported = supported;
            }

            protected override SystemLinkType[] SupportedSystemLinkTypes
            {
                get { return _supported; }
            }
        }

        /// <summary>
        /// Reads one string from the next segment. A reader that stopped early or read too far
        /// leaves something other than "next" here, and the check fails.
        /// </summary>
        private static string Next(Package pkg)
        {
            string text = null;
            pkg.ReadSegment().Read(ref text);
            return text;
        }

        /// <summary>
        /// Appends the end marker and returns the reloaded package with the given flag, ready for a
        /// node's Read.
        /// </summary>
        private static Package Ending(Package pkg, PackageFlag flag)
        {
            pkg.Write("next");
            pkg = PackageTests.Reloaded(pkg);
            pkg.Flag = flag;
            return pkg;
        }

        [Fact]
        public void VersionOneStepsReadTheNoParticipantsFlagIntoTheRightAction()
        {
            foreach (bool flag in new[] { true, false })
            {
                Package pkg = Ending(new Package(PackageType.Define, new V1ActivityNode { NoParticipants = flag }), PackageFlag.None);
                // Starting from Pass shows the value came from the package: true maps to Run,
                // false to Exception.
                ActivityNode activity = new ActivityNode { NoParticipantsAction = NoParticipantsAction.Pass };
                activity.Read(pkg);
                Assert.Equal(flag ? NoParticipantsAction.Run : NoParticipantsAction.Exception, activity.NoParticipantsAction);
                Assert.True(activity.JumpIfProcessed);
                Assert.Equal("next", Next(pkg));

                // A decision step in segment version 1, written field by field. Here the same bool
                // maps differently: true to Pass, false to Pend.
                pkg = new Package(PackageType.Define);
                pkg.BeginSegment(1);
                pkg.Write("7");
                pkg.Write("Check");
                pkg.Write(0);
                pkg.Write(flag);
                pkg.Write(true);
                pkg.Write(new CodeBlock("x", false));
                pkg.Write(false); // no TimeoutRule, InitCreateRecordSet
                pkg.Write(false);
                pkg.Write(false);
                pkg.Write(false);
                pkg.Write(false); // no Rules
                // The last field of the segment, read into RelatiedSprite.
                pkg.Write("sprite");
                pkg.EndSegment();
                pkg.Write(new ParticipantCollection());
                pkg.Write(new ParticipantPolicy());
                pkg.Write(new FlowDataSet());
                pkg = Ending(pkg, PackageFlag.None);
                DecisionStep step = new DecisionStep { NoParticipantsAction = NoParticipantsAction.Run };
                step.Read(pkg);
                Assert.Equal(flag ? NoParticipantsAction.Pass : NoParticipantsAction.Pend, step.NoParticipantsAction);
                Assert.Equal("sprite", step.RelatiedSprite);
                Assert.Equal("next", Next(pkg));
            }
        }

        [Fact]
        public void VersionZeroProcessesAndVersionOneFileAdaptersStopBeforeTheLaterFields()
        {
            // A version-0 process segment followed by its collections. Reading must reach the node
            // list and stop just before the marker.
            Package pkg = new Package(PackageType.Define);
            pkg.BeginSegment(0);
            pkg.Write("Old");
            pkg.Write(Guid.Empty);
            pkg.Write(0);
            pkg.Write(true);
            pkg.Write(true);
            pkg.Write(true);
            pkg.Write(new Version(1, 2));
            pkg.Write(true);
            pkg.EndSegment();
            pkg.Write(new NodeCollection { new EndNode { Name = "E" } });
            pkg.Write(new LinkCollection());
            pkg.Write(new BPMObjectNameCollection());
            pkg.Write(new ProcessProperty());
            pkg.Write(new MessageGroupCollection());
            pkg.Write(new EventCollection());
            pkg.Write(new TableIdentityCollection());
            pkg = Ending(pkg, PackageFlag.None);
            BPMProcess process = new BPMProcess();
            process.Read(pkg);
            Assert.Equal("E", process.Nodes.Single().Name);
            Assert.Equal("next", Next(pkg));

            pkg = new Package(PackageType.Define);
            // ProcessNode.Write supplies the common node fields; the file-adapter fields follow in
            // a version-1 segment.
            new ProcessNode(FlowElementType.FileAdapter) { Name = "F" }.Write(pkg);
            pkg.BeginSegment(1);
            pkg.Write("fs");
            pkg.Write("*.doc");
            pkg.Write(new AspxBlock("a"));
            pkg.Write(new AspxBlock("b"));
            // The third block is read as Path.
            pkg.Write(new AspxBlock("/p"));
            pkg.Write(true);
            pkg.EndSegment();
            pkg = Ending(pkg, PackageFlag.None);
            FileAdapterNode adapter = new FileAdapterNode();
            // Set before reading, and it survives because a version-1 segment carries no
            // attachment fields.
            adapter.AttachmentFields.Add("Kept");
            adapter.Read(pkg);
            Assert.Equal("/p", adapter.Path);
            Assert.Equal(new[] { "Kept" }, adapter.AttachmentFields);
            Assert.Equal("next", Next(pkg));
        }

        /// <summary>
        /// Builds a human-node package in segment version 1. The bool written from links != null
        /// tells the reader whether links and two more name lists follow the two data sets. The
        /// final "ext" list is read into RecedeBackExtGroups in both cases.
        /// </summary>
        private static Package HumanNode(NodePermision permision, SystemLinkCollection links)
        {
            Package pkg = new Package(PackageType.Define);
            new ProcessNode(FlowElementType.Activity) { Name = "Old" }.Write(pkg);
            pkg.BeginSegment(1);
            pkg.Write("form.aspx");
            pkg.WriteIEnum(AttachPermisionType.Download); // V3.x attachment fields
            pkg.Write(false);
            pkg.Write(0);
            pkg.WriteIEnum((AttachPromptType)0);
            pkg.WriteLEnum(permision);
            pkg.Write(false); // no message items
            pkg.Write(true);
            pkg.Write("Biz");
            pkg.Write(false); // no AttachControl
            pkg.Write(links != null);
            pkg.Write("group");
            pkg.Write(true);
            pkg.Write(true); // RecedeBackExtGroups
            pkg.Write(true); // recede-back expression
            pkg.Write("mobile.aspx");
            pkg.EndSegment();
            pkg.Write(new FlowDataSet());
            pkg.Write(new FlowDataSet());
            if (links != null)
            {
                pkg.Write(links);
                pkg.Write(new BPMObjectNameCollection { "token receiver" });
                pkg.Write(new BPMObjectNameCollection { "expression" });
            }
            pkg.Write(new BPMObjectNameCollection { "ext" });
            return pkg;
        }

        private static string[] Links(HumanProcessNode node)
        {
            // Sorted "type:permission" strings. A value with two flags prints as "Write, Erase".
            return node.SystemLinks.Select(l => l.LinkType + ":" + l.Permision).OrderBy(s => s).ToArray();
        }

        [Fact]
        public void HumanNodesWithoutSerializedLinksBuildThemFromThePermissionAndKeepOnlySupportedOnes()
        {
            // Supports CustomerAhead and FlowEnd and already holds a FlowEnd link before the read.
            LinkNode node = new LinkNode(SystemLinkType.CustomerAhead, SystemLinkType.FlowEnd);
            node.SystemLinks.Add(new SystemLink(SystemLinkType.FlowEnd, NodePermision.Read));
            Package pkg = Ending(HumanNode(NodePermision.Write | NodePermision.Erase, null), PackageFlag.None);
            node.Read(pkg);
            // With no links in the package, the Write and Erase permission becomes the
            // CustomerAhead link. The FlowEnd link held before the read remains.
            Assert.Equal(new[] { "CustomerAhead:Write, Erase", "FlowEnd:Read" }, Links(node));
            Assert.Equal(new[] { "ext" }, node.RecedeBackExtGroups);
            Assert.Equal("next", Next(pkg));

            HumanProcessNode plain = new HumanProcessNode(NodePermision.None, FlowElementType.Activity);
            plain.Read(Ending(HumanNode(NodePermision.Write, null), PackageFlag.None));
            // The base HumanProcessNode ends with no links from the same kind of package.
            Assert.Empty(plain.SystemLinks);

            // A DownloadData package carries older lists after the links; they are skipped.
            SystemLinkCollection links = new SystemLinkCollection
            {
                new SystemLink(SystemLinkType.FlowEnd, NodePermision.Read),
                new SystemLink(SystemLinkType.CustomerAhead, NodePermision.Write),
                new SystemLink(SystemLinkType.CustomerAhead, NodePermision.Erase),
            };
            node = new LinkNode(SystemLinkType.CustomerAhead);
            pkg = Ending(HumanNode(NodePermision.Read, links), PackageFlag.DownloadData);
            node.Read(pkg);
            // Only CustomerAhead is supported, so FlowEnd is dropped. Of the two CustomerAhead
            // links only the first, Write, is kept.
            Assert.Equal(new[] { "CustomerAhead:Write" }, Links(node));
            Assert.Equal(new[] { "ext" }, node.RecedeBackExtGroups);
            Assert.Equal("next", Next(pkg));
        }
    }
}
