/*
 * Holds the access list of one record, named by table and key, together with its RDACE entries. It
 * packs one segment for the table and key and writes the entry collection after that segment.
 */
namespace BPM.Client.Security
{
    public class RDACL : BPMObject
    {
        public RDACL()
            : base()
        {
        }
        public RDACL(string tableName, string key)
        {
            _tableName = tableName;
            _key = key;
        }

        private string _tableName;
        public string TableName
        {
            get { return _tableName; }
            set { _tableName = value; }
        }

        private string _key;
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        private RDACECollection _aces;
        public RDACECollection ACEs
        {
            // Created on first read, so Write and Read always have a collection; setting null just
            // makes the next get build an empty one.
            get
            {
                if (_aces == null) _aces = new RDACECollection();
                return _aces;
            }
            set { _aces = value; }
        }

        #region IPackable 成员

        public override void Write(Package pkg)
        {
            pkg.BeginSegment();
            pkg.Write(_tableName);
            pkg.Write(_key);
            pkg.EndSegment();
            pkg.Write(ACEs);
        }

        public override void Read(Package pkg)
        {
            Segment seg = pkg.ReadSegment();
            seg.Read(ref _tableName);
            seg.Read(ref _key);
            pkg.Read(ACEs);
        }

        #endregion
    }
}
