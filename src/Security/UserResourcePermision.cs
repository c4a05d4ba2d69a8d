/*
 * Describes one permission the current operator has on a resource: the resource identifier, the
 * permission name and display name, its type, and whether a leadership token makes it usable.
 * Write and Read move the five fields through one Package segment in the same order. The
 * collection below keys entries by permission name and lets Package readers create and append
 * items.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using BPM.Client;

namespace BPM.Client.Security
{
    /// <summary>
    /// 当前操作员在SID上
    /// </summary>
    [DataContract]
    public class UserResourcePermision : BPMObject
    {
        private string _rsid;
        private string _permName;
        private string _permDisplayName;
        /// <summary>
        /// RSID
        /// </summary>
        [DataMember(Order = 0)]
        public string RSID
        {
            get { return _rsid; }
            set { _rsid = value; }
        }
        /// <summary>
        /// 权限名称
        /// </summary>
        [DataMember(Order = 1)]
        public string PermName
        {
            get { return _permName; }
            set { _permName = value; }
        }
        /// <summary>
        /// 权限显示名称
        /// </summary>
        [DataMember(Order = 2)]
        public string PermDisplayName
        {
            get { return _permDisplayName; }
            set { _permDisplayName = value; }
        }
        /// <summary>
        /// 权限类型
        /// </summary>
        [DataMember(Order = 3)]
        [JsonConverter(typeof(StringEnumConverter))]
        public UserResourcePermisionType PermType
        {
            get { return _permType; }
            set { _permType = value; }
        }
        /// <summary>
        /// 是否领导令牌授权可用
        /// </summary>
        [DataMember(Order = 4)]
        public bool LeadershipTokenEnabled
        { get { return _leadershipTokenEnabled; } set { _leadershipTokenEnabled = value; } }

        #region 包交换 读写..
        /// <summary>
        /// New instances start with type None and the leadership token disabled.
        /// </summary>
        private UserResourcePermisionType _permType = UserResourcePermisionType.None;
        private bool _leadershipTokenEnabled = false;
        /// <summary>
        /// Read takes the same five fields back in this sequence, so the two orders must match.
        /// </summary>
        public override void Write(Package pkg)
        {
            pkg.BeginSegment();
            pkg.Write(_rsid);
            pkg.Write(_permName);
            pkg.Write(_permDisplayName);
            pkg.WriteIEnum(_permType);
            pkg.Write(_leadershipTokenEnabled);
            pkg.EndSegment();
        }

        public override void Read(Package pkg)
        {
            Segment sg = pkg.ReadSegment();
            sg.Read(ref _rsid);
            sg.Read(ref _permName);
            sg.Read(ref _permDisplayName);
            sg.Read(ref _permType);
            sg.Read(ref _leadershipTokenEnabled);
        }
        #endregion
    }
    public class UserResourcePermisionCollection : BPMList<UserResourcePermision>, IPackableCollection
    {
        protected override string GetKey(UserResourcePermision value)
        {
            // Entries are keyed by permission name, not by resource identifier, so the key alone
            // does not tell the same permission on two resources apart.
            return value.PermName;
        }

        public virtual IPackableItem GetNewItem()
        {
            return new UserResourcePermision();
        }

        public void InterAdd(IPackableItem value)
        {
            // The as cast turns any item that is not a UserResourcePermision into null.
            this.Add(value as UserResourcePermision);
        }
    }
}
