/*
 * Carries five strings for an organisation unit: Write packs the full name, name, code, RSID and
 * namespace into one segment, and Read takes them back in the same sequence. Each value also has a
 * DataMember property, so data-contract serialization covers the same five fields. The properties
 * only store and return their values, and any of them may be null or empty.
 */
namespace BPM.Client
{
    /// <summary>
    /// An organisation unit as the server sends it: its full name (the path from the root), its
    /// name, its code, its resource id and the namespace of its organisation.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class _OU : BPMObject
    {
        private string _fullName;
        private string _name;
        private string _code;
        private string _rsid;
        private string _nameSpace;

        [System.Runtime.Serialization.DataMember]
        public string FullName
        {
            get { return _fullName; }
            set { _fullName = value; }
        }

        [System.Runtime.Serialization.DataMember]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [System.Runtime.Serialization.DataMember]
        public string Code
        {
            get { return _code; }
            set { _code = value; }
        }

        [System.Runtime.Serialization.DataMember]
        public string RSID
        {
            get { return _rsid; }
            set { _rsid = value; }
        }

        [System.Runtime.Serialization.DataMember]
        public string NameSpace
        {
            get { return _nameSpace; }
            set { _nameSpace = value; }
        }

        /// <summary>
        /// Read depends on this order, so a field added here must go at the same place there.
        /// </summary>
        public override void Write(Package pkg)
        {
            pkg.BeginSegment();
            pkg.Write(_fullName);
            pkg.Write(_name);
            pkg.Write(_code);
            pkg.Write(_rsid);
            pkg.Write(_nameSpace);
            pkg.EndSegment();
        }

        public override void Read(Package pkg)
        {
            Segment seg = pkg.ReadSegment();
            seg.Read(ref _fullName);
            seg.Read(ref _name);
            seg.Read(ref _code);
            seg.Read(ref _rsid);
            seg.Read(ref _nameSpace);
        }
    }
}
