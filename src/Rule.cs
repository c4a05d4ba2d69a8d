namespace BPM.Client
{
    /// <summary>
    /// A node's routing rule, by name.
    /// </summary>
    public class Rule : BPMObject
    {
        private string _name;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public override void Write(Package pkg)
        {
            pkg.BeginSegment();
            pkg.Write(_name);
            pkg.EndSegment();
        }

        public override void Read(Package pkg)
        {
            Segment seg = pkg.ReadSegment();
            seg.Read(ref _name);
        }
    }
}
