/*
 * Describes one access entry on a data record: which table and key it covers, which SID it grants
 * to, which permission, and the flags and remarks that travel with it. RDACE packs its eleven
 * fields into one segment in a fixed order and reads them back in that same order. ID, CreateDate
 * and CreateBy have no setters and are filled only by Read. RDACECollection holds a record's
 * entries and lets callers find one by SID and permission.
 */
using System;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace BPM.Client.Security
{
    [DataContract]
    public class RDACE : BPMObject
    {
        public RDACE()
            : base()
        {
        }

        private int _id;
        [DataMember]
        public int ID
        {
            get { return _id; }
        }

        private string _tableName;
        [DataMember]
        public string TableName
        {
            get { return _tableName; }
            set { _tableName = value; }
        }

        private string _key;
        [DataMember]
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        /// <summary>
        /// StringEnumConverter makes JSON carry the SIDType as its name rather than its number.
        /// </summary>
        private SIDType _sidType;
        [DataMember]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public SIDType SIDType
        {
            get { return _sidType; }
            set { _sidType = value; }
        }

        private string _sid;
        [DataMember]
        public string SID
        {
            get { return _sid; }
            set { _sid = value; }
        }

        private string _permision;
        [DataMember]
        public string Permision
        {
            get { return _permision; }
            set { _permision = value; }
        }

        private bool _leadershipToken = false;
        [DataMember]
        public bool LeadershipToken
        {
            get { return _leadershipToken; }
            set { _leadershipToken = value; }
        }

        private bool _publicByUser = false;
        [DataMember]
        public bool PublicByUser
        {
            get { return _publicByUser; }
            set { _publicByUser = value; }
        }

        private DateTime _createDate;
        [DataMember]
        public DateTime CreateDate
        {
            get { return _createDate; }
        }

        private string _createBy;
        [DataMember]
        public string CreateBy
        {
            get { return _createBy; }
        }

        private string _comments;
        [DataMember]
        public string Comments
        {
            get { return _comments; }
            set { _comments = value; }
        }

        /// <summary>
        /// Asks the server for a readable name only for the five SID types listed; any other type,
        /// or a lookup that returns null or empty, falls back to the raw SID. Example: an Account
        /// entry whose lookup returns a name shows that name, while one whose lookup returns an
        /// empty string shows SID.
        /// </summary>
        public string GetSIDDisplayName(BPMConnection cn)
        {
            string sidText = null;
            if ((SIDType == SIDType.Account || SIDType == SIDType.Role
                || SIDType == SIDType.RoleSchema || SIDType == SIDType.Group)
                || SIDType == SIDType.OU)
                sidText = SecurityManager.TryGetObjectNameFromSID(cn, SIDType, SID);
            if (string.IsNullOrEmpty(sidText)) sidText = SID;
            return sidText;
        }

        #region IPackable 成员

        /// <summary>
        /// Field order here is the wire format: Read takes the same eleven values in the same
        /// sequence, so adding or moving a field means changing both methods.
        /// </summary>
        public override void Write(Package pkg)
        {
            pkg.BeginSegment();
            pkg.Write(_id);
            pkg.Write(_tableName);
            pkg.Write(_key);
            pkg.WriteIEnum(_sidType);
            pkg.Write(_sid);
            pkg.Write(_permision);
            pkg.Write(_leadershipToken);
            pkg.Write(_publicByUser);
            pkg.Write(_createDate);
            pkg.Write(_createBy);
            pkg.Write(_comments);
            pkg.EndSegment();
        }

        public override void Read(Package pkg)
        {
            Segment seg = pkg.ReadSegment();
            seg.Read(ref _id);
            seg.Read(ref _tableName);
            seg.Read(ref _key);
            seg.Read(ref _sidType);
            seg.Read(ref _sid);
            seg.Read(ref _permision);
            seg.Read(ref _leadershipToken);
            seg.Read(ref _publicByUser);
            seg.Read(ref _createDate);
            seg.Read(ref _createBy);
            seg.Read(ref _comments);
        }

        #endregion
    }

    /// <summary>
    /// GetNewItem and InterAdd create and append RDACE items, as IPackableCollection requires.
    /// </summary>
    public class RDACECollection : BPMList<RDACE>, IPackableCollection
    {
        protected override string GetKey(RDACE value)
        {
            return string.Empty;
        }

        /// <summary>
        /// Linear scan that returns the first entry whose SID and Permision both match under
        /// NameCompare.EquName, or null when none does.
        /// </summary>
        public RDACE TryGetItem(string sid, string perm)
        {
            foreach (RDACE ace in this)
            {
                if (NameCompare.EquName(sid, ace.SID) && NameCompare.EquName(perm, ace.Permision)) return ace;
            }
            return null;
        }

        #region IPackableCollection 成员

        public virtual IPackableItem GetNewItem()
        {
            return new RDACE();
        }

        public void InterAdd(IPackableItem value)
        {
            base.Add((value as RDACE));
        }

        #endregion
    }
}
