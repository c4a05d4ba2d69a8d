/*
 * Fetches and updates organization members over a BPMConnection. Every call makes the same round
 * trip: build a Package from a request type and its arguments, Send it, then Receive the reply on
 * the same connection and read the result into an object. Each Send is therefore paired with its
 * Receive. The instance helpers call the static ones with this member's FullName. MemberCollection
 * converts members into users and checks membership by account.
 */
namespace BPM.Client
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public class Member : _Member
    {
        private User _user;

		/// <summary>
		/// Lazily creates an empty User on first read. Nothing in this class fills it from the
		/// server, and it has no setter.
		/// </summary>
		public User InternalUser
		{
			get
			{
				if(_user == null)
					_user = new User();
				return _user;
			}
		}

        /// <summary>
        /// Declared with new to hide the inherited FromFullName, so calls made through Member
        /// return a Member filled by Open.
        /// </summary>
        new public static Member FromFullName(BPMConnection cn, string memberFullName)
        {
            Member result = new Member();
            result.Open(cn, memberFullName);
            return result;
        }
        

        public virtual void Open(BPMConnection cn, string memberFullName)
        {
            Package pkgOut = new Package(PackageType.OU_GetMember, memberFullName);
            pkgOut.Send(cn);
            Package pkgIn = Package.Receive(cn);
            // Fills this instance from the reply instead of creating a new object, so FromFullName
            // and overrides of Open work on the caller's object.
            pkgIn.Read(this);
        }

        public static Member TryGetMember(BPMConnection cn, string memberFullName)
        {
            Package pkgOut = new Package(PackageType.OU_GetMember4Exists, memberFullName);
            pkgOut.Send(cn);
            Package pkgIn = Package.Receive(cn);

            // The reply starts with a segment holding an exists flag, and member data follows only
            // when the flag is true. The flag must therefore be read first, and a missing member
            // makes the method return null.
            bool exists = false;
            Segment seg = pkgIn.ReadSegment();
            seg.Read(ref exists);

            Member result = null;

            if (exists)
            {
                result = new Member();
                pkgIn.Read(result);
            }

            return result;
        }

        /// <summary>
        /// Uses the same protocol as the overload that takes a name, but looks the member up by
        /// position id.
        /// </summary>
        public static Member TryGetMember(BPMConnection cn, int positionId)
        {
            Package pkgOut = new Package(PackageType.OU_GetMember4PosId, positionId);
            pkgOut.Send(cn);
            Package pkgIn = Package.Receive(cn);

            bool exists = false;
            Segment seg = pkgIn.ReadSegment();
            seg.Read(ref exists);

            Member result = null;

            if (exists)
            {
                result = new Member();
                pkgIn.Read(result);
            }

            return result;
        }


        /// <summary>
        /// 取得用户
        /// </summary>
        public virtual User GetUser(BPMConnection cn)
        {
            User result = new User();
            // Opens a separate User by this member's account on each call, which costs one server
            // round trip; InternalUser is not involved.
            result.Open(cn, this._userAccount);
            return result;
        }

        /// <summary>
        /// 取得兼管部门
        /// </summary>
        public static OUCollection GetFGOUs(BPMConnection cn, string memberFullName)
        {
            Package pkgOut = new Package(PackageType.OU_GetFGOUs, memberFullName);
            pkgOut.Send(cn);
            Package pkgIn = Package.Receive(cn);

            OUCollection collection = new OUCollection();
            pkgIn.Read(collection);

            return collection;
        }

        /// <summary>
        /// 取得兼管业务
        /// </summary>
        public static BPMObjectNameCollection GetFGYWs(BPMConnection cn, string memberFullName)
        {
            Package pkgOut = new Package(PackageType.OU_GetFGYWs, memberFullName);
            pkgOut.Send(cn);
            Package pkgIn = Package.Receive(cn);

            BPMObjectNameCollection collection = new BPMObjectNameCollection();
            pkgIn.Read(collection);

            return collection;
        }

        /// <summary>
        /// 取得上级主管
        /// </summary>
        public static SupervisorCollection GetSupervisors(BPMConnection cn, string memberFullName)
        {
            Package pkgOut = new Package(PackageType.OU_GetSupervisors, memberFullName);
            pkgOut.Send(cn);
            Package pkgIn = Package.Receive(cn);

            SupervisorCollection collection = new SupervisorCollection();
            pkgIn.Read(collection);

            return collection;
        }

        /// <summary>
        /// 取得直属下级
        /// </summary>
        public static DirectXSCollection GetDirectXSs(BPMConnection cn, string memberFullName)
        {
            Package pkgOut = new Package(PackageType.OU_GetDirectXSs, memberFullName);
            pkgOut.Send(cn);
            Package pkgIn = Package.Receive(cn);

            DirectXSCollection collection = new DirectXSCollection();
            pkgIn.Read(collection);

            return collection;
        }

        /// <summary>
        /// 更新人员
        /// </summary>
        public static Member UpdateMember(BPMConnection cn, string oufullname, string orgMemberFullName, 
            Member member, User user,
            BPMObjectNameCollection fgOUs, BPMObjectNameCollection fgYWs, SupervisorCollection supervisors)
        {
            // Sends all arguments in one package. The reply is read into the passed member, and
            // that same instance is returned.
            Package pkgOut = new Package(PackageType.OU_UpdateMember, oufullname, orgMemberFullName, member, user, fgOUs, fgYWs, supervisors);
            pkgOut.Send(cn);
            Package pkgIn = Package.Receive(cn);
            pkgIn.Read(member);

            return member;
        }

        /// <summary>
        /// 调整上级主管
        /// </summary>
        public static void SetSupervisors(BPMConnection cn, string memberFullName, SupervisorCollection supervisors)
        {
            Package pkgOut = new Package(PackageType.OU_SetSupervisors, memberFullName, supervisors);
            pkgOut.Send(cn);
            // The reply is received to complete the round trip, but its content is discarded.
            Package.Receive(cn);
        }

        /// <summary>
        /// 取得上级部门
        /// </summary>
        public static OU GetParentOU(BPMConnection cn, string memberFullName, string ouLevel)
        {
            Package pkgOut = new Package(PackageType.OU_GetParentOU, memberFullName, ouLevel);
            pkgOut.Send(cn);
            Package pkgIn = Package.Receive(cn);

            OU ou = new OU();

            pkgIn.Read(ou);

            // A reply OU with a null or empty Name is treated as not found and returned as null.
            if (string.IsNullOrEmpty(ou.Name))
                ou = null;

            return ou;

        }

        /// <summary>
        /// 取得兼管部门
        /// </summary>
        public virtual OUCollection GetFGOUs(BPMConnection cn)
        {
            return GetFGOUs(cn, base.FullName);
        }

        /// <summary>
        /// 取得兼管业务
        /// </summary>
        public virtual BPMObjectNameCollection GetFGYWs(BPMConnection cn)
        {
            return GetFGYWs(cn, base.FullName);
        }

        /// <summary>
        /// 取得上级主管
        /// </summary>
        public virtual SupervisorCollection GetSupervisors(BPMConnection cn)
        {
            return GetSupervisors(cn, base.FullName);
        }

        /// <summary>
        /// 取得直属下级
        /// </summary>
        public virtual DirectXSCollection GetDirectXSs(BPMConnection cn)
        {
            return GetDirectXSs(cn, base.FullName);
        }

        /// <summary>
        /// 取得上级部门
        /// </summary>
        public virtual OU GetParentOU(BPMConnection cn, string ouLevel)
        {
            return GetParentOU(cn, base.FullName, ouLevel);
        }

        /// <summary>
        /// 取得上级部门
        /// </summary>
        public virtual OU GetParentOU(BPMConnection cn)
        {
            // Passes a null ouLevel through to the request.
            return this.GetParentOU(cn, null);
        }

        /// <summary>
        /// 取得友好方式全名（按所有管理部门取）
        /// </summary>
        public virtual string GetFriendlyFullName(BPMConnection cn)
        {
            // Joins the parent OU's friendly name and this member's account with a slash. For a
            // parent friendly name X and account u1, the result is X/u1.
            return this.GetParentOU(cn).GetFriendlyFullName(cn) + "/" + this.UserAccount;
        }


    }

    /// <summary>
    /// Implements IPackableCollection: GetNewItem supplies an empty Member for each item, and
    /// InterAdd appends it to the list.
    /// </summary>
    public class MemberCollection : BPMList<Member>, IPackableCollection
    {
		/// <summary>
		/// OU成员集合转换为用户集合
		/// </summary>
		public UserCollection ToUserCollection()
		{
			// Copies only the account and display name into each new User; other user fields stay
			// at their defaults, and duplicate accounts are kept.
			UserCollection result = new UserCollection();
			foreach(Member member in this)
			{
				User user = new User();
				user.Account = member.UserAccount;
				user.DisplayName = member.UserDisplayName;
				result.Add(user);
			}
			return result;
		}

        /// <summary>
		/// 判断是否含有此人
		/// </summary>
		public bool ContainsUser(string account)
		{
			// A linear scan that stops at the first member whose account matches according to
			// NameCompare.EquName. An empty collection returns false.
			foreach(Member member in this)
			{
                if (NameCompare.EquName(member.UserAccount, account))
				{
					return true;
				}
			}
			return false;
		}

        #region IPackable 成员

        public virtual IPackableItem GetNewItem()
        {
            return new Member();
        }

        public void InterAdd(IPackableItem value)
        {
            this.Add(value as Member);
        }

        #endregion
    }
}
