/*
 * Holds a link between two process nodes, named by their names. It packs both names into one
 * segment, from-name first, and Read takes them back in that order.
 */
namespace BPM.Client
{
    /// <summary>
    /// A link between two nodes of a process, by their names.
    /// </summary>
    public class Link : BPMObject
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
            // Read overwrites both fields, so a reused Link keeps nothing from before.
            Segment seg = pkg.ReadSegment();
            seg.Read(ref _fromNodeName);
            seg.Read(ref _toNodeName);
        }
    }

    public class LinkCollection : PackableList<Link>
    {
    }
}
