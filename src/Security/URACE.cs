/*
 * Holds one access-control entry for a resource: who it applies to (a SID type plus up to three
 * role parameters), which operations it allows, denies or grants under a leadership token, and
 * whether it is inherited or may be passed on. The data travels two ways: the DataMember and JSON
 * attributes drive contract serialization, while Write and Read move it through a Package segment
 * in a fixed field order. EquRole decides whether two entries target the same principal, and URACL
 * uses it to pair an inherited entry with a local one. GetSIDDisplayName picks a readable label
 * for the principal.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;
using BPM.Client;

namespace BPM.Client.Security
{
    /// <summary>
    /// SID类型(资源访问控制表里)
    /// </summary>
    [DataContract]
    public class URACE : BPMObject
    {
        /// <summary>
        /// 输出文本
        /// </summary>
        public override string ToString()
        {
            // Example: a Group entry with SID "g1", the other two parameters null and not
            // inherited, gives "Group/g1// A:... D:... L:... local". The three permission
            // collections are read through their properties, so formatting creates empty ones
            // instead of failing on null.
            return string.Format("{0}/{1}/{2}/{3} A:{4} D:{5} L:{6} {7}",
                _sidType.ToString(), _aceRoleParam1, _aceRoleParam2, _aceRoleParam3,
                ((AllowPermision).ToString()),
                ((DenyPermision).ToString()),
                ((LeadershipTokenPermision).ToString()),
                _inherited ? "inheri" : "local");

        }

        #region 属性
        private SIDType _sidType; /// SID类型
        private string _aceRoleParam1; /// 控制项参数1
        private string _aceRoleParam2;    /// 控制项参数2
        private string _aceRoleParam3; /// 控制项参数3
        /// <summary>
        /// These three collections may stay null until a property getter first reads them and
        /// creates an empty one.
        /// </summary>
        private BPMObjectNameCollection _allowPermision; /// 允许的操作
        private BPMObjectNameCollection _denyPermision; /// 拒绝的操作
        private BPMObjectNameCollection _leadershipTokenPermision; /// 领导令牌操作
        private bool _inherited; /// 是否继承
        private bool _inheritable; /// 是否允许被继承
        private DateTime _createDate; /// 创建时间
        private string _createBy; /// 创建人
        /// <summary>
        /// SID类型
        /// </summary>
        [DataMember(Order = 0)]
        [JsonConverter(typeof(StringEnumConverter))]
        public SIDType SIDType
        {
            get { return _sidType; }
            set { _sidType = value; }
        }
        /// <summary>
        /// SID / Role
        /// </summary>
        [DataMember(Order = 1)]
        public string SID
        {
            // SID and ACERoleParam1 both read and write _aceRoleParam1, so setting either name
            // changes the other.
            get { return _aceRoleParam1; }
            set { _aceRoleParam1 = value; }
        }
        /// <summary>
        /// ACERoleParam1
        /// </summary>
        public string ACERoleParam1
        {
            // This property has no DataMember, so contract serialization carries the value only
            // once, under SID.
            get { return _aceRoleParam1; }
            set { _aceRoleParam1 = value; }
        }
        /// <summary>
        /// ACERoleParam2
        /// </summary>
        [DataMember(Order = 2)]
        public string ACERoleParam2
        {
            get { return _aceRoleParam2; }
            set { _aceRoleParam2 = value; }
        }
        /// <summary>
        /// 用于角色SID_TYPE，存储的是函数内码 
        /// </summary>
        public string FuncGuid
        {
            // FuncGuid and ACERoleParam3 share _aceRoleParam3, and only ACERoleParam3 is a
            // DataMember.
            get { return _aceRoleParam3; }
            set { _aceRoleParam3 = value; }
        }
        /// <summary>
        /// ACERoleParam3
        /// </summary>
        [DataMember(Order = 3)]
        public string ACERoleParam3
        {
            get { return _aceRoleParam3; }
            set { _aceRoleParam3 = value; }
        }
        /// <summary>
        /// 资源访问标识
        /// </summary>
        [DataMember(Order = 4)]
        public string RSID
        {
            get { return _rsid; }
            set { _rsid = value; }
        }
        /// <summary>
        /// The backing field is declared after its property, and Write and Read move it after the
        /// three role parameters.
        /// </summary>
        private string _rsid; /// 资源标识
        /// <summary>
        /// 允许的操作
        /// </summary>
        [DataMember(Order = 5)]
        public BPMObjectNameCollection AllowPermision
        { get { if (_allowPermision == null) _allowPermision = new BPMObjectNameCollection(); return _allowPermision; } set { _allowPermision = value; } }
        /// <summary>
        /// 拒绝的操作
        /// </summary>
        [DataMember(Order = 6)]
        public BPMObjectNameCollection DenyPermision
        { get { if (_denyPermision == null) _denyPermision = new BPMObjectNameCollection(); return _denyPermision; } set { _denyPermision = value; } }

        /// <summary>
        /// 领导令牌操作
        /// </summary>
        [DataMember(Order = 7)]
        public BPMObjectNameCollection LeadershipTokenPermision
        { get { if (_leadershipTokenPermision == null) _leadershipTokenPermision = new BPMObjectNameCollection(); return _leadershipTokenPermision; } set { _leadershipTokenPermision = value; } }

        /// <summary>
        /// 是否继承
        /// </summary>
        [DataMember(Order = 8)]
        public bool Inherited
        {
            get { return _inherited; }
            set { _inherited = value; }
        }
        /// <summary>
        /// 是否允许被继承
        /// </summary>
        [DataMember(Order = 9)]
        public bool Inheritable
        {
            get { return _inheritable; }
            set { _inheritable = value; }
        }
        /// <summary>
        /// 创建日期
        /// </summary>
        [DataMember(Order = 10)]
        public DateTime CreateDate
        {
            get { return _createDate; }
            set { _createDate = value; }
        }
        /// <summary>
        /// 创建者
        /// </summary>
        [DataMember(Order = 11)]
        public string CreateBy
        {
            get { return _createBy; }
            set { _createBy = value; }
        }
        #endregion

        #region 包交换 读写..
        /// <summary>
        /// Read consumes these same fields in this same order, so adding or moving a field needs
        /// the same change in both methods.
        /// </summary>
        public override void Write(Package pkg)
        {
            pkg.BeginSegment();
            pkg.WriteIEnum(_sidType);
            pkg.Write(_aceRoleParam1);
            pkg.Write(_aceRoleParam2);
            pkg.Write(_aceRoleParam3);
            pkg.Write(_rsid);
            // These lines use the properties rather than the fields, so a collection that was
            // never touched is created empty and written, not passed as null.
            pkg.Write(AllowPermision);
            pkg.Write(DenyPermision);
            pkg.Write(LeadershipTokenPermision);
            pkg.Write(_inherited);
            pkg.Write(_inheritable);
            pkg.Write(_createDate);
            pkg.Write(_createBy);
            pkg.EndSegment();
        }

        /// <summary>
        /// The values are read by reference straight into the backing fields, including the
        /// collections, so the lazy getters are bypassed.
        /// </summary>
        public override void Read(Package pkg)
        {
            Segment sg = pkg.ReadSegment();
            sg.Read(ref _sidType);
            sg.Read(ref _aceRoleParam1);
            sg.Read(ref _aceRoleParam2);
            sg.Read(ref _aceRoleParam3);
            sg.Read(ref _rsid);

            sg.Read(ref _allowPermision);
            sg.Read(ref _denyPermision);
            sg.Read(ref _leadershipTokenPermision);
            sg.Read(ref _inherited);
            sg.Read(ref _inheritable);
            sg.Read(ref _createDate);
            sg.Read(ref _createBy);
        }

        #endregion

        #region 判断当前ACE和 指定的roleACE 是否是相同的角色

        /// <summary>
        /// 判断当前角色ACE 是否和指定的角色ACE是同一个角色
        /// </summary>
        /// <param name="aceTest"></param>
        /// <returns></returns>
        public bool EquRole(URACE aceTest)
        {
            // aceTest must not be null. Entries of different SID types never match, even when
            // their names are equal.
            if (this.SIDType != aceTest.SIDType) return false;
            switch (this.SIDType)
            {
                case SIDType.Script:
                case SIDType.Company:
                case SIDType.Office:
                case SIDType.UserTag:
                case SIDType.Group:
                    if (NameCompare.EquName(SID, aceTest.SID)) return true;
                    return false;
                case SIDType.ResourceRole:
                    // ACERoleParam1 is the same field as SID, so this compares the same stored
                    // value as the branch above. Any SID type not listed returns false.
                    if (NameCompare.EquName(ACERoleParam1, aceTest.ACERoleParam1)) return true;
                    return false;
            }
            return false;
        }

        public string GetSIDDisplayName(BPMConnection cn)
        {
            string displayName = null;
            // True for Office, UserTag, Script, Group and Company. Only these types ask
            // SecurityManager to resolve the SID to an object name through the connection.
            if (!(this.SIDType != SIDType.Office &&
                       this.SIDType != SIDType.UserTag &&
                       this.SIDType != SIDType.Script &&
                       this.SIDType != SIDType.Group) ||
                       this.SIDType == SIDType.Company)
                displayName = SecurityManager.TryGetObjectNameFromSID(cn, SIDType, SID);
            if (SIDType == SIDType.ResourceRole)
            {
                // For ResourceRole, ACERoleParam2 replaces any earlier result.
                displayName = ACERoleParam2;
            }
            // Fallback: when the lookup or ACERoleParam2 gives null or empty, the first parameter
            // is shown. For example, a ResourceRole entry with an empty ACERoleParam2 and
            // ACERoleParam1 "r1" displays "r1".
            if (string.IsNullOrEmpty(displayName))
                displayName = ACERoleParam1;
            return displayName;
        }
        #endregion
    }
}
