/*
 * Client-side operations on organisational units: each static method sends one request Package
 * over a BPMConnection, waits for the reply with Package.Receive, and reads the result from it
 * into a segment value, a new object or an object passed in. Instance methods forward to the
 * static ones, passing this unit's FullName as the path. Requests and replies are paired on the
 * connection, so every method receives a reply even when it ignores the content. OUCollection
 * holds the units returned by these calls and keys them by Name.
 */
using System.Data;
using System.IO;
using System.Threading;

namespace BPM.Client
{
    /// <summary>
    /// 组织结构
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class OU : _OU
    {
        /// <summary>
        /// A plain public field, false unless the caller sets it.
        /// </summary>
        public bool IsRootOU = false;

        public OU()
        {
        }
        /// <summary>
        /// Sets only FullName and Name locally; no request is sent.
        /// </summary>
        public OU( string fullName, string name )
        {
            this.FullName = fullName;
            this.Name = name;
        }
        /// <summary>
        /// 得到缺省的扩展属性
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="nameSpace"></param>
        /// <returns></returns>
        public static DataColumnCollection GetExtColumns( BPMConnection cn, string nameSpace )
        {
            Package pkg = new Package( PackageType.GetEmptyExtAttrsTable, nameSpace );
            pkg.Send( cn );
            Package rePkg = Package.Receive( cn );
            string xml = string.Empty;
            // The reply's first segment carries the schema as one XML string.
            Segment seg = rePkg.ReadSegment();
            seg.Read( ref xml );
            StringReader sr = new StringReader( xml );
            DataSet ds = new DataSet( "ExtAttrs" );
            // ReadXmlSchema builds tables and columns only; no rows are loaded.
            ds.ReadXmlSchema( sr );
            sr.Close();
            // Clone copies the structure without rows, and renaming the copy gives a table named
            // by server and namespace joined, e.g. server value A with namespace B gives AB; a
            // schema with no table makes Tables[0] throw.
            DataTable tbl = ds.Tables[0].Clone();
            tbl.TableName = cn.Server + nameSpace;
            return tbl.Columns;
        }
        public static OU TryGetOUFromCode( BPMConnection cn, string code )
        {
            Package pkg = new Package( PackageType.TryGetOUFromCode, code );
            pkg.Send( cn );

            OU ou = new OU();
            Package rePkg = Package.Receive( cn );
            rePkg.Read( ou );
            // An OU read back with a null or empty Name counts as not found, so the method returns
            // null instead of a blank OU.
            if( string.IsNullOrEmpty( ou.Name ) )
                ou = null;
            return ou;
        }

        /// <summary>
        /// Returns the string from the reply's first segment; the public instance method of the
        /// same name calls it with this unit's FullName.
        /// </summary>
        private static string GetFriendlyFullName(BPMConnection cn, string ouFullName)
        {
            Package pkg = new Package(PackageType.GetOUFriendlyFullName, ouFullName);
            pkg.Send( cn );

            string sRet = null;
            Package rePkg = Package.Receive( cn );
            Segment seg = rePkg.ReadSegment();
            seg.Read( ref sRet );
            return sRet;
        }
        /// <summary>
        /// 打开指定的组织结构。
        /// 如果该组织结构不存在，则 Name 属性为空串，且 FullName 属性不变。
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="ouFullName"></param>
        public void Open( BPMConnection cn, string ouFullName )
        {
            Package pkg = new Package( PackageType.OpenOU, ouFullName );
            pkg.Send( cn );
            Package rePkg = Package.Receive( cn );
            // The reply is read into this instance itself, replacing the fields it already held.
            rePkg.Read( this );

        }
        /// <summary>
        /// 创建 OU 的新实例并载入指定路径的 OU
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="ouFullName"></param>
        /// <returns></returns>
        public static OU FromFullName( BPMConnection cn, string ouFullName )
        {
            // Never returns null; check Name on the result to tell whether the unit exists, unlike
            // TryGetOUFromCode.
            OU ou = new OU();
            ou.Open( cn, ouFullName );
            return ou;
        }
        /// <summary>
        /// 获取此组织结构元素下的所有子级组织结构元素
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="oufullname"></param>
        /// <returns></returns>
        public static OUCollection GetChildren( BPMConnection cn, string oufullname )
        {
            // The reply is read into a new OUCollection, so the result is never null.
            Package pkg = new Package( PackageType.GetChildren, oufullname );
            pkg.Send( cn );
            Package rePkg = Package.Receive( cn );
            OUCollection coll = new OUCollection();
            rePkg.Read( coll );
            return coll;
        }
        /// <summary>
        /// 创建新的组织机构
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="providerPerfix">组织机构中需要统一的前缀，如根的名称等。</param>
        /// <param name="ou">新创建的组织结构对象</param>
        /// <returns></returns>
        public OU CreateOrg( BPMConnection cn, string providerPerfix, OU ou )
        {
            // Does not use this unit's fields; it forwards to the connection's CreateOrg with the
            // given prefix and OU.
            return cn.CreateOrg( providerPerfix, ou );
        }
        /// <summary>
        /// 添加一个组织机构为指定父组织机构的子组织机构
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="parentOuFullName"></param>
        /// <param name="ou"></param>
        /// <returns></returns>
        public static OU AddChildOU( BPMConnection cn, string parentOuFullName, OU ou )
        {
            // Returns a new OU read from the reply; the ou argument is only sent and is not
            // updated.
            Package pkg = new Package( PackageType.AddOUChild, parentOuFullName, ou );
            pkg.Send( cn );
            Package rePkg = Package.Receive( cn );
            OU tmpOu = new OU();
            rePkg.Read( tmpOu );
            return tmpOu;
        }
        /// <summary>
        /// 更新组织机构
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="ouFullName"></param>
        /// <param name="ou"></param>
        /// <returns></returns>
        public static OU UpdateOU( BPMConnection cn, string ouFullName, OU ou )
        {
            // As with AddChildOU, the result is a fresh OU from the reply and the argument stays
            // as it was passed.
            Package pkg = new Package( PackageType.UpdateOU, ouFullName, ou );
            pkg.Send( cn );
            Package rePkg = Package.Receive( cn );
            OU tmpOu = new OU();
            rePkg.Read( tmpOu );
            return tmpOu;
        }
        /// <summary>
        /// 计算新的OU的排序码。
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="parentou">父OU的路径</param>
        /// <returns></returns>
        public static int GetNewOrderIndex( BPMConnection cn, string parentou )
        {
            Package pkg = new Package( PackageType.GetNewOUOrderIndex, parentou );
            pkg.Send( cn );
            // The new index is the single int in the reply's first segment.
            int ret = 1;
            Package receivePkg = Package.Receive( cn );
            Segment seg = receivePkg.ReadSegment();
            seg.Read( ref ret );

            return ret;
        }
        /// <summary>
        /// 删除组织结构
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="oufullname"></param>
        public static void Delete( BPMConnection cn, string oufullname )
        {
            // Only the reply's arrival matters; its content is not read, so the call returns after
            // the server answers.
            Package pkg = new Package( PackageType.DeleteOU, oufullname );
            pkg.Send( cn );
            Package.Receive( cn );
        }
        /// <summary>
        /// 修改组织结构的名称
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="oufullname"></param>
        /// <param name="newName"></param>
        /// <returns></returns>
        public static OU Rename( BPMConnection cn, string oufullname, string newName )
        {
            // Sends the current path and the new name; the renamed unit comes back as a fresh OU,
            // so an existing OU object for the old path keeps its old FullName.
            Package pkg = new Package( PackageType.RenameOU, oufullname, newName );
            pkg.Send( cn );
            Package rePkg = Package.Receive( cn );
            OU tmpOu = new OU();
            rePkg.Read( tmpOu );
            return tmpOu;
        }
        /// <summary>
        /// 获取此组织中的所有成员
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="oufullname"></param>
        /// <returns></returns>
        public static MemberCollection GetMembers( BPMConnection cn, string oufullname )
        {
            // Like GetChildren, returns a new collection filled from the reply, never null.
            Package pkg = new Package( PackageType.GetMembers, oufullname );
            pkg.Send( cn );
            Package rePkg = Package.Receive( cn );
            MemberCollection coll = new MemberCollection();
            rePkg.Read( coll );
            return coll;
        }
        /// <summary>
        /// 获取此OU上的所有角色
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="oufullname"></param>
        /// <returns></returns>
        public static RoleCollection GetRoles( BPMConnection cn, string oufullname )
        {
            Package pkg = new Package( PackageType.GetRoles, oufullname );
            pkg.Send( cn );
            Package rePkg = Package.Receive( cn );
            RoleCollection coll = new RoleCollection();
            rePkg.Read( coll );
            return coll;
        }

        public static OU GetParentOU(BPMConnection cn, string oufullname, string ouLevel)
        {
            Package pkg = new Package( PackageType.GetParentOU, oufullname, ouLevel);
            pkg.Send( cn );
            Package rePkg = Package.Receive( cn );

            // The reply begins with a segment holding a flag; only when it is true does an OU
            // follow, otherwise the method returns null. ouLevel is sent as given, and the
            // two-argument overload sends null.
            bool hasVal = false;
            Segment seg = rePkg.ReadSegment();
            seg.Read(ref hasVal);

            OU ou = null;
            if (hasVal)
            {
                ou = new OU();
                rePkg.Read(ou);
            }
            return ou;

        }

        public static OU GetParentOU( BPMConnection cn, string oufullname ) {
            return GetParentOU(cn, oufullname, null);
        }
        /// <summary>
        /// 为此OU添加新的成员
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="oufullname"></param>
        /// <param name="importUserAccount">BPM系统之外的用户账户（如Windows域服务器账户）</param>
        /// <param name="member"></param>
        /// <param name="user">用于创建的用户对象</param>
        /// <param name="fgOUs">影响的组织机构成员，（如：@前缀的部门成员，或#前缀的角色成员）</param>
        /// <param name="fgYWs">影响的业务组成员，（暂时请传null）</param>
        /// <param name="supervisors">管理者，（暂时请传null）</param>
        /// <returns></returns>
        public static Member AddMember( BPMConnection cn, string oufullname, string importUserAccount, Member member, User user, BPMObjectNameCollection fgOUs, BPMObjectNameCollection fgYWs, SupervisorCollection supervisors )
        {
            // Null fgOUs, fgYWs or supervisors are replaced with empty collections before packing,
            // so the request always carries all three.
            if( fgOUs == null )
                fgOUs = new BPMObjectNameCollection();
            if( fgYWs == null )
                fgYWs = new BPMObjectNameCollection();
            if( supervisors == null )
                supervisors = new SupervisorCollection();

            Package pkg = new Package( PackageType.AddMember, oufullname, importUserAccount, member, user, fgOUs, fgYWs, supervisors );
            pkg.Send( cn );

            Package rePkg = Package.Receive( cn );
            // The reply is read into the caller's member object, and that same instance is
            // returned, so the argument is updated in place.
            rePkg.Read( member );

            return member;
        }


        /// <summary>
        /// Only the unit path and the outside account name are sent; the member comes back as a new
        /// object read from the reply.
        /// </summary>
        public static Member AddMember(BPMConnection cn, string oufullname, string importUserAccount) {
            Package pkg = new Package( PackageType.AddMemberBySearch, oufullname, importUserAccount);
            pkg.Send( cn );
            Package rePkg = Package.Receive( cn );
            Member member = new Member();
            rePkg.Read( member );
            return member;
        }

        /// <summary>
        /// 为此OU添加角色
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="oufullname"></param>
        /// <param name="role">角色对象</param>
        /// <param name="members">初始成员</param>
        /// <returns></returns>
        public static Role AddRole( BPMConnection cn, string oufullname, Role role, BPMObjectNameCollection members )
        {
            Package pkg = new Package( PackageType.AddRole, oufullname, role, members );
            pkg.Send( cn );
            Package rePkg = Package.Receive( cn );
            // The reply is read into the role passed in, which is also the return value.
            rePkg.Read( role );

            return role;
        }
        /// <summary>
        /// 删除此OU上指定的成员或角色
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="ouFullName"></param>
        /// <param name="roles">删除的角色名</param>
        /// <param name="members">删除的成员名</param>
        public static void DeleteRoleAndMembers( BPMConnection cn, string ouFullName, BPMObjectNameCollection roles, BPMObjectNameCollection members )
        {
            // Both name lists go in one request; the reply content is ignored.
            Package pkg = new Package( PackageType.DeleteOURoleAndMembers, ouFullName, roles, members );
            pkg.Send( cn );
            Package.Receive( cn );
        }
        /// <summary>
        /// 上移此OU上指定的成员或角色。
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="ouFullName"></param>
        /// <param name="members">移动的成员名</param>
        public static bool MoveUpMembers( BPMConnection cn, string ouFullName, BPMObjectNameCollection members )
        {
            Package pkg = new Package( PackageType.MoveUpMembers, ouFullName, members );
            pkg.Send( cn );
            Package rePkg = Package.Receive( cn );
            bool isTop = false;
            Segment seg = rePkg.ReadSegment();
            // Returns the flag from the reply, named isTop here; MoveDownMembers returns the
            // matching isBottom flag.
            seg.Read( ref isTop );
            return isTop;
        }
        /// <summary>
        /// 下移此OU上指定的成员或角色
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="ouFullName"></param>
        /// <param name="members">移动的成员名</param>
        public static bool MoveDownMembers( BPMConnection cn, string ouFullName, BPMObjectNameCollection members )
        {
            Package pkg = new Package( PackageType.MoveDownMembers, ouFullName, members );
            pkg.Send( cn );
            Package rePkg = Package.Receive( cn );
            bool isBottom = false;
            Segment seg = rePkg.ReadSegment();
            seg.Read( ref isBottom );
            return isBottom;
        }
        /// <summary>
        /// 将指定的角色和成员移动到指定的OU中
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="srcOUFullName">源OU的路径</param>
        /// <param name="tagOUFullName">目的OU的路径</param>
        /// <param name="roles">角色名</param>
        /// <param name="members">成员名</param>
        public static void MoveRoleAndMembers( BPMConnection cn, string srcOUFullName, string tagOUFullName, BPMObjectNameCollection roles, BPMObjectNameCollection members )
        {
            // Roles and members move from the source path to the target path in one request;
            // nothing is read from the reply.
            Package pkg = new Package( PackageType.MoveOURoleAndMembers, srcOUFullName, tagOUFullName, roles, members );
            pkg.Send( cn );
            Package.Receive( cn );

        }
        /// <summary>
        /// 将指定的角色和成员复制到指定的OU中
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="srcOUFullName">源OU的路径</param>
        /// <param name="tagOUFullName">目的OU的路径</param>
        /// <param name="roles">角色名</param>
        /// <param name="members">成员名</param>
        public static void CopyRoleAndMembers( BPMConnection cn, string srcOUFullName, string tagOUFullName, BPMObjectNameCollection roles, BPMObjectNameCollection members )
        {
            Package pkg = new Package( PackageType.CopyOURoleAndMembers, srcOUFullName, tagOUFullName, roles, members );
            pkg.Send( cn );
            Package.Receive( cn );
        }
        /// <summary>
        /// 将指定的OU移动到指定的OU中
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="srcOUFullName">源OU的路径</param>
        /// <param name="tagOUFullName">目的OU的路径</param>
        public static void MoveOU( BPMConnection cn, string srcOUFullName, string tagOUFullName )
        {
            // Moves a whole unit under the target path; OU objects the caller holds for the source
            // keep their old FullName.
            Package pkg = new Package( PackageType.MoveOU, srcOUFullName, tagOUFullName );
            pkg.Send( cn );
            Package.Receive( cn );
        }
        /// <summary>
        /// 将指定的OU复制到指定的OU中
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="srcOUFullName">源OU的路径</param>
        /// <param name="tagOUFullName">目的OU的路径</param>
        public static void CopyOU( BPMConnection cn, string srcOUFullName, string tagOUFullName )
        {
            // Copies the unit under the target path; nothing is returned, so the copy has to be
            // loaded with Open or GetChildren on the target.
            Package pkg = new Package( PackageType.CopyOU, srcOUFullName, tagOUFullName );
            pkg.Send( cn );
            Package.Receive( cn );
        }

        /// <summary>
        /// 获取此OU的父OU
        /// </summary>
        /// <param name="cn"></param>
        /// <returns></returns>
        public OU GetParentOU( BPMConnection cn ) {
            // Uses this unit's FullName and the null level of the two-argument overload.
            return GetParentOU(cn, this.FullName);
        }

        /// <summary>
        /// 获取此组织结构元素下的所有子级组织结构元素
        /// </summary>
        /// <param name="cn"></param>
        /// <returns></returns>
        public virtual OUCollection GetChildren( BPMConnection cn )
        {
            // Instance overloads like this one pass FullName to the static method, so FullName
            // must be set, by Open, a loader or the two-argument constructor, before calling them.
            return GetChildren( cn, this.FullName );
        }
        /// <summary>
        /// 删除此组织结构
        /// </summary>
        /// <param name="cn"></param>
        public virtual void Delete( BPMConnection cn )
        {
            Delete( cn, this.FullName );
        }
        /// <summary>
        /// 为此OU添加新的成员
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="importUserAccount">BPM系统之外的用户账户（如Windows域服务器账户）</param>
        /// <param name="member"></param>
        /// <param name="user">用于创建的用户对象</param>
        /// <param name="fgOUs">影响的组织机构成员，（如：@前缀的部门成员，或#前缀的角色成员）</param>
        /// <param name="fgYWs">影响的业务组成员，（暂时请传null）</param>
        /// <param name="supervisors">管理者，（暂时请传null）</param>
        /// <returns></returns>
        public virtual Member AddMember( BPMConnection cn, string importUserAccount, Member member, User user, BPMObjectNameCollection fgOUs, BPMObjectNameCollection fgYWs, SupervisorCollection supervisors )
        {
            // Null optional collections are turned into empty ones by the static overload.
            return AddMember( cn, this.FullName, importUserAccount, member, user, fgOUs, fgYWs, supervisors );
        }
        /// <summary>
        /// 为此OU添加角色
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="role">角色对象</param>
        /// <param name="members">初始成员</param>
        /// <returns></returns>
        public virtual Role AddRole( BPMConnection cn, Role role, BPMObjectNameCollection members )
        {
            return AddRole( cn, this.FullName, role, members );
        }
        /// <summary>
        /// 删除此OU上指定的成员或角色
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="roles">删除的角色名</param>
        /// <param name="members">删除的成员名</param>
        public virtual void DeleteRoleAndMembers( BPMConnection cn, BPMObjectNameCollection roles, BPMObjectNameCollection members )
        {
            DeleteRoleAndMembers( cn, this.FullName, roles, members );
        }
        /// <summary>
        /// 上移此OU上指定的成员或角色。
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="members">移动的成员名</param>
        public virtual bool MoveUpMembers( BPMConnection cn, BPMObjectNameCollection members )
        {
            return MoveUpMembers( cn, this.FullName, members );
        }
        /// <summary>
        /// 下移此OU上指定的成员或角色
        /// </summary>
        /// <param name="cn"></param>
        /// <param name="members">移动的成员名</param>
        public virtual bool MoveDownMembers( BPMConnection cn, BPMObjectNameCollection members )
        {
            return MoveDownMembers( cn, this.FullName, members );
        }

        /// <summary>
        /// 得到此OU.
        /// </summary>
        /// <param name="cn"></param>
        /// <returns></returns>
        public virtual string GetFriendlyFullName(BPMConnection cn)
        {
            return GetFriendlyFullName(cn, this.FullName);
        }

        /// <summary>
        /// 此OU的所有扩展属性的DataSet,以namespace为key,
        /// </summary>
        protected static DataSet _extAttrSets = null;
        /// <summary>
        /// 同步锁
        /// </summary>
        protected static ReaderWriterLock _rwl = new ReaderWriterLock();
    }

    /// <summary>
    /// Filled by Package.Read in GetChildren; GetNewItem supplies a blank OU and InterAdd adds an
    /// item cast with as, so an item that is not an OU is added as null.
    /// </summary>
    public class OUCollection : BPMList<OU>, BPM.IPackableCollection
    {

        #region IPackableCollection 成员

        public virtual BPM.IPackableItem GetNewItem()
        {
            return new OU();
        }
        public void InterAdd( BPM.IPackableItem value )
        {
            this.Add( value as OU );
        }

        #endregion

        /// <summary>
        /// The key is Name, not FullName; a null entry gets the empty string as its key.
        /// </summary>
        protected override string GetKey( OU value )
        {
            if( value == null )
                return string.Empty;
            else
                return value.Name;
        }
    }
}
