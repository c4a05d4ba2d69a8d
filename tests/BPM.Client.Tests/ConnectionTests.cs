using BPM.Client;
using Xunit;

namespace BPM.Client.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void ProcessSavedOnTheServerLoadsBackAndARefusalCarriesTheServersMessage()
        {
            BPMConnection cn = StandIn.Connect("alice");
            string path = StandIn.Unique("Leave");
            BPMProcess process = new BPMProcess();
            process.Nodes.Add(new StartNode { Name = "Start" });

            process.SaveAsNewVersion(cn, path, false);
            Assert.Equal(path, process.Name);
            Assert.Equal(new System.Version(1, 0), process.Version);

            BPMException refused = Assert.Throws<BPMException>(() => process.Save(cn, path, new System.Version(1, 0), false));
            Assert.Contains("already exists", refused.Message);

            BPMProcess loaded = new BPMProcess();
            loaded.Load(cn, path, null);
            Assert.Equal("Start", Assert.Single(loaded.Nodes).Name);
            cn.Close();
        }
    }
}
