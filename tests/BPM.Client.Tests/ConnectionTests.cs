/*
 * A refused save must surface the server's message as a BPMException and leave the connection
 * usable. Only after Close do later calls fail, with an IOException.
 */
using BPM.Client;
using Xunit;

namespace BPM.Client.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void ARefusedRequestThrowsTheServersMessageTheConnectionStaysUsableUntilClosed()
        {
            BPMConnection cn = StandIn.Connect("alice");
            string path = StandIn.Unique("Leave");
            BPMProcess process = new BPMProcess();
            process.Nodes.Add(new StartNode { Name = "Start" });
            process.SaveAsNewVersion(cn, path, false);

            // A second save at the version SaveAsNewVersion just stored is refused.
            BPMException refused = Assert.Throws<BPMException>(() => process.Save(cn, path, process.Version, false));
            Assert.Contains("already exists", refused.Message);

            BPMProcess loaded = new BPMProcess();
            loaded.Load(cn, path, null);
            Assert.Equal("Start", Assert.Single(loaded.Nodes).Name);
            cn.Close();
            Assert.Throws<System.IO.IOException>(() => loaded.Load(cn, path, null));
        }
    }
}
