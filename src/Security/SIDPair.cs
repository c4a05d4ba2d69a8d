/*
 * Pairs a SIDType with a SID string and packs both as one segment, the type first through
 * WriteIEnum and then the SID; Read takes them in the same order. SIDPairCollection keys its items
 * by SID. Group members, security tokens and record publishing all pass SIDs around in this form.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace BPM.Client.Security
{
    [DataContract]
    public class SIDPair : BPMObject
    {
        public SIDPair()
            : base()
        {
        }

        public SIDPair(SIDType sidType, string sid)
        {
            _sidType = sidType;
            _sid = sid;
        }

        private SIDType _sidType;
        [DataMember(Order = 0)]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public SIDType SIDType
        {
            get { return _sidType; }
            set { _sidType = value; }
        }

        private string _sid;
        [DataMember(Order = 1)]
        public string SID
        {
            get { return _sid; }
            set { _sid = value; }
        }

        #region IPackable 成员

        public override void Write(Package pkg)
        {
            pkg.BeginSegment();
            pkg.WriteIEnum(_sidType);
            pkg.Write(_sid);
            pkg.EndSegment();
        }

        public override void Read(Package pkg)
        {
            Segment seg = pkg.ReadSegment();
            seg.Read(ref _sidType);
            seg.Read(ref _sid);
        }

        #endregion
    }

    public class SIDPairCollection : BPMList<SIDPair>, IPackableCollection
    {
        protected override string GetKey(SIDPair value)
        {
            // A null item maps to an empty key instead of reading SID from null.
            if (value == null) return string.Empty;
            return value.SID;
        }

        #region IPackableCollection 成员

        public virtual IPackableItem GetNewItem()
        {
            return new SIDPair();
        }

        public void InterAdd(IPackableItem value)
        {
            base.Add((value as SIDPair));
        }

        #endregion
    }
}
