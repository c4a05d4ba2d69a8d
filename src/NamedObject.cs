namespace BPM.Client
{
    /// <summary>
    /// An object that the library knows only by its name.
    /// </summary>
    public class NamedObject : BPMObject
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
