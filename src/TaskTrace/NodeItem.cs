/*
 * A node in a task's trace, known only by its node name, which Write packs as a one-string segment
 * and Read takes back; NodeItemCollection gathers these nodes as a packable list.
 */
using BPM.Client;

namespace BPM.Client.TaskTrace
{
    /// <summary>
    /// A node in a task's trace, by name.
    /// </summary>
    public class NodeItem : BPMObject
    {
        private string _nodeName;

        public string NodeName
        {
            get { return _nodeName; }
            set { _nodeName = value; }
        }

        public override void Write(Package pkg)
        {
            pkg.BeginSegment();
            pkg.Write(_nodeName);
            pkg.EndSegment();
        }

        public override void Read(Package pkg)
        {
            Segment seg = pkg.ReadSegment();
            seg.Read(ref _nodeName);
        }
    }

    public class NodeItemCollection : PackableList<NodeItem>
    {
    }
}
