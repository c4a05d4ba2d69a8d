namespace BPM.Client
{
    /// <summary>
    /// A role of an OU: its name and its full name (the OU's full name, "/" and the name), which
    /// the server gives.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class _Role : BPMObject
    {
        private string _name;
        private string _fullName;

        [System.Runtime.Serialization.DataMember]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [System.Runtime.Serialization.DataMember]
        public string FullName
        {
            get { return _fullName; }
            set { _fullName = value; }
        }

        public override void Write(Package pkg)
        {
            pkg.BeginSegment();
            pkg.Write(_name);
            pkg.Write(_fullName);
            pkg.EndSegment();
        }

        public override void Read(Package pkg)
        {
            Segment seg = pkg.ReadSegment();
            seg.Read(ref _name);
            seg.Read(ref _fullName);
        }
    }
}
