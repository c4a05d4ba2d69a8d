using BPM.Client;
using Xunit;

namespace BPM.Client.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void ARefusedRequestThrowsTheServersMessageAndTheConnectionStaysUsable()
        {
            BPMConnection cn = StandIn.Connect("alice");
            Assert.Equal("127.0.0.1", cn.Server);
            Assert.Equal("alice", cn.Account);
            string path = StandIn.Unique("Leave");
            BPMProcess process = new BPMProcess();
            process.Nodes.Add(new StartNode { Name = "Start" });
            process.SaveAsNewVersion(cn, path, false);

            BPMException refused = Assert.Throws<BPMException>(() => process.Save(cn, path, process.Version, false));
            Assert.Contains("already exists", refused.Message);

            BPMProcess loaded = new BPMProcess();
            loaded.Load(cn, path, null);
            Assert.Equal("Start", Assert.Single(loaded.Nodes).Name);
            cn.Close();
        }
    }
}
