using BPM.Client;

namespace BPM.Client.TaskTrace
{
    /// <summary>
    /// A link in a task's trace, by its two node names.
    /// </summary>
    public class LinkItem : BPMObject
    {
        private string _fromNodeName;
        private string _toNodeName;

        public string FromNodeName
        {
            get { return _fromNodeName; }
            set { _fromNodeName = value; }
        }

        public string ToNodeName
        {
            get { return _toNodeName; }
            set { _toNodeName = value; }
        }

        public override void Write(Package pkg)
        {
            pkg.BeginSegment();
            pkg.Write(_fromNodeName);
            pkg.Write(_toNodeName);
            pkg.EndSegment();
        }

        public override void Read(Package pkg)
        {
            Segment seg = pkg.ReadSegment();
            seg.Read(ref _fromNodeName);
            seg.Read(ref _toNodeName);
        }
    }

    public class LinkItemCollection : PackableList<LinkItem>
    {
    }
}
