/*
 * Checks how Package writes values, groups them into segments and reads them back after a save.
 * Each test builds a package and passes it through Reloaded, so reads see only the saved bytes. It
 * then reads in the order written, either from the package directly or from the Segment that
 * ReadSegment returns. The cases cover reads past a segment's end, enum widths, type mismatches,
 * collections with their counts, versioned segments that steer BPMProcess.Read, and flags that
 * change what a node or process writes.
 */
using System;
using System.IO;
using System.Linq;
using BPM.Client;
using BPM.Client.Security;
using Xunit;

namespace BPM.Client.Tests
{
    public class PackageTests
    {
        /// <summary>
        /// Round-trips a package. Save writes into a memory stream, and the position is reset to 0
        /// so the new Package reads from the first byte; left at the end, the new package would
        /// find nothing to read.
        /// </summary>
        internal static Package Reloaded(Package pkg)
        {
            MemoryStream stream = new MemoryStream();
            pkg.Save(stream);
            stream.Position = 0;
            return new Package(stream);
        }

        [Fact]
        public void ReadingPastASegmentsEndKeepsARefValueAndGivesAnOutItsDefault()
        {
            // The string given to the constructor reads back as the only value of the package's
            // first segment.
            Package pkg = Reloaded(new Package(PackageType.Define, "only"));
            Segment seg = pkg.ReadSegment();
            string text = null;
            seg.Read(ref text);
            // Once its one value is read, the segment reports no more data, so every read below
            // runs past its end.
            Assert.False(seg.HasData);

            int count = 7;
            string name = "kept";
            Version version = new Version(1, 0);
            // Past the end, ref reads leave the variable as it was (7 and "kept"), while the out
            // read below sets version to its default, null.
            seg.Read(ref count);
            seg.Read(ref name);
            seg.Read(out version);
            Assert.Equal(new object[] { "only", 7, "kept", null }, new object[] { text, count, name, version });

            // The package holds no second segment, yet ReadSegment still returns one whose ref
            // reads keep the caller's value.
            pkg.ReadSegment().Read(ref name);
            Assert.Equal("kept", name);
        }

        [Fact]
        public void EnumsReadBackAtTheWidthTheyWereWrittenAndAWrongTypeFails()
        {
            Package pkg = new Package(PackageType.Define);
            pkg.BeginSegment();
            // The two enums are written by different methods. The reads below get both back and
            // then land on the int 5, so each read consumed exactly what its writer wrote.
            pkg.WriteIEnum(SIDType.Group);
            pkg.WriteLEnum(NodePermision.Read | NodePermision.Attach);
            pkg.Write(5);
            pkg.Write("text");
            pkg.EndSegment();
            Segment seg = Reloaded(pkg).ReadSegment();

            SIDType sidType = SIDType.Account;
            NodePermision permision = NodePermision.None;
            seg.Read(ref sidType);
            seg.Read(ref permision);
            Assert.Equal(SIDType.Group, sidType);
            Assert.Equal(NodePermision.Read | NodePermision.Attach, permision);

            string text = null;
            // The next value is the int 5, so a string read throws. The failed read does not move
            // past the value, which is why the int read that follows still gets 5.
            Assert.Throws<InvalidDataException>(() => seg.Read(ref text));
            int number = 0;
            seg.Read(ref number);
            // The string "text" is now next, so an int read fails in the same way.
            Assert.Throws<InvalidDataException>(() => seg.Read(ref number));
        }

        [Fact]
        public void NameCollectionsReadBackInsideAndOutsideASegmentAndCollectionsCarryTheirCount()
        {
            BPMObjectNameCollection names = new BPMObjectNameCollection { "a", "b" };
            LinkCollection links = new LinkCollection { new Link { FromNodeName = "S", ToNodeName = "T" }, new Link { FromNodeName = "T", ToNodeName = "E" } };
            // The collections given to the constructor are read back outside any segment and ahead
            // of the segment written below, in the order they were passed.
            Package pkg = new Package(PackageType.Define, names, links);
            pkg.BeginSegment();
            pkg.Write(true);
            pkg.Write(names);
            pkg.EndSegment();

            pkg = Reloaded(pkg);
            BPMObjectNameCollection outside = new BPMObjectNameCollection { "old" };
            // The target already holds "old" but ends up with only the two stored names, so the
            // read replaces the contents rather than appending.
            pkg.Read(outside);
            Assert.Equal(new[] { "a", "b" }, outside);

            LinkCollection read = new LinkCollection();
            pkg.Read(read);
            Assert.Equal(new[] { "S>T", "T>E" }, read.Select(l => l.FromNodeName + ">" + l.ToNodeName));

            Segment seg = pkg.ReadSegment();
            bool flag = false;
            BPMObjectNameCollection inside = null;
            seg.Read(ref flag);
            // Reading into a null reference yields a filled collection. The count written with the
            // names tells the read where they stop.
            seg.Read(ref inside);
            Assert.Equal(new[] { "a", "b" }, inside);
        }

        [Fact]
        public void SegmentVersionsAndHasFlagsDecideWhatAProcessReads()
        {
            // A process written before table identities: the flags say false and the old names
            // become identities in the Default data source.
            Package pkg = new Package(PackageType.Define);
            // Segment version 1 makes BPMProcess.Read take the older layout, so the eight values
            // that follow must match that layout in order and type.
            pkg.BeginSegment(1);
            pkg.Write("Old");
            pkg.Write(Guid.Empty);
            pkg.Write(0);
            pkg.Write(false);
            pkg.Write(false);
            pkg.Write(false);
            pkg.Write(new Version(3, 1));
            pkg.Write(true);
            pkg.EndSegment();
            // These five values follow the segment, outside it, in the order BPMProcess.Read
            // expects.
            pkg.Write(new NodeCollection());
            pkg.Write(new LinkCollection());
            pkg.Write(new BPMObjectNameCollection { "Orders" });
            pkg.Write(new ProcessProperty());
            pkg.Write(new MobileFormSetting());

            BPMProcess process = new BPMProcess();
            process.Read(Reloaded(pkg));
            Assert.Equal(new Version(3, 1), process.Version);
            TableIdentity identity = process.GlobalTableIdentitys.Single();
            Assert.Equal("Default/Orders", identity.DataSourceName + "/" + identity.TableName);
            // No value written here holds events, so the collection stays empty.
            Assert.Empty(process.Events);
        }

        [Fact]
        public void PublicPackagesLeaveOutNodesAndDownloadDataPackagesCarryOlderRows()
        {
            BPMProcess process = new BPMProcess { Name = "P" };
            process.Nodes.Add(new StartNode { Name = "S" });
            process.Events.Add(new Event { Name = "E" });
            Package pkg = new Package(PackageType.Define);
            // With the Public flag the process writes no nodes, but its events are still written.
            pkg.Flag = PackageFlag.Public;
            process.Write(pkg);
            BPMProcess read = new BPMProcess();
            read.Read(Reloaded(pkg));
            Assert.Empty(read.Nodes);
            Assert.Equal("E", read.Events.Single().Name);

            pkg = new Package(PackageType.Define);
            pkg.Flag = PackageFlag.DownloadData;
            new JoinNode { Name = "J" }.Write(pkg);
            // A count of 2 followed by two rows. Under DownloadData, JoinNode.Read consumes them
            // after the node, so the next read lands on "next".
            pkg.Write(2);
            pkg.Write("row 1");
            pkg.Write("row 2");
            pkg.Write("next");
            pkg = Reloaded(pkg);
            JoinNode join = new JoinNode();
            join.Read(pkg);
            string next = null;
            pkg.ReadSegment().Read(ref next);
            Assert.Equal("J", join.Name);
            Assert.Equal("next", next);
        }
    }
}
