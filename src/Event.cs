namespace BPM.Client
{
    /// <summary>
    /// An event of a process or node, by name.
    /// </summary>
    public class Event : BPMObject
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
