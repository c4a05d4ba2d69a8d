// Stand-in for the BPM server: the organisation store (OUs with their members and roles, and
// users) and the SID look-ups that security requests make in it.
using System;
using System.Collections.Generic;
using System.Linq;
using BPM.Client;

namespace BPMServer
{
    public class StoredOU
    {
        public OU OU;
        public string ParentFullName;
        /// <summary>
        /// Place among its parent's children (or among the roots): children are listed by it.
        /// </summary>
        public int OrderIndex;
        public List<StoredMember> Members = new List<StoredMember>();
        public List<StoredRole> Roles = new List<StoredRole>();
    }

    public class StoredMember
    {
        public Member Member;
        public int PositionId;
        public BPMObjectNameCollection FGOUs = new BPMObjectNameCollection();
        public BPMObjectNameCollection FGYWs = new BPMObjectNameCollection();
        public SupervisorCollection Supervisors = new SupervisorCollection();
    }

    public class StoredRole
    {
        public Role Role;
        public string SID;
        /// <summary>
        /// Full names of the role's members.
        /// </summary>
        public BPMObjectNameCollection Members = new BPMObjectNameCollection();
    }

    public partial class StandInServer
    {
        /// <summary>
        /// OUs by full name.
        /// </summary>
        protected readonly Dictionary<string, StoredOU> _ous = new Dictionary<string, StoredOU>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Users by account.
        /// </summary>
        protected readonly Dictionary<string, User> _users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);

        protected const string AccountSIDPrefix = "S_AC_";

        protected const string OUSIDPrefix = "S_OU_";
        protected const string RoleSIDPrefix = "S_RL_";

        /// <summary>
        /// The last position id given to a member; each member gets the next.
        /// </summary>
        private int _lastPositionId;

        protected int NewPositionId()
        {
            return ++_lastPositionId;
        }

        protected static string NewSID(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N");
        }

        protected StoredOU FindOU(string fullName)
        {
            StoredOU ou;
            return fullName != null && _ous.TryGetValue(fullName, out ou) ? ou : null;
        }

        protected StoredOU FindOUOrRefuse(string fullName)
        {
            StoredOU ou = FindOU(fullName);
            if (ou == null)
                throw new RefusedException("No OU " + fullName + " is stored.");
            return ou;
        }

        /// <summary>
        /// The stored OUs, ordered by full name so that look-ups that could match several answer
        /// the same way every time.
        /// </summary>
        protected IEnumerable<StoredOU> AllOUs()
        {
            return _ous.Values.OrderBy(o => o.OU.FullName, StringComparer.OrdinalIgnoreCase);
        }

        protected IEnumerable<StoredOU> ChildrenOf(string parentFullName)
        {
            return _ous.Values.Where(o => NameCompare.EquName(o.ParentFullName, parentFullName)).OrderBy(o => o.OrderIndex);
        }

        /// <summary>
        /// The OU and every OU below it.
        /// </summary>
        protected List<StoredOU> Subtree(StoredOU top)
        {
            return _ous.Values.Where(o => IsSameOrBelow(o.OU.FullName, top.OU.FullName)).ToList();
        }

        protected static bool IsSameOrBelow(string name, string top)
        {
            return name != null && (NameCompare.EquName(name, top) || name.StartsWith(top + "/", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The OU's chain from its root down to itself.
        /// </summary>
        protected List<StoredOU> Chain(StoredOU ou)
        {
            List<StoredOU> chain = new List<StoredOU>();
            for (StoredOU o = ou; o != null; o = FindOU(o.ParentFullName))
                chain.Insert(0, o);
            return chain;
        }

        protected int NewOrderIndex(string parentFullName)
        {
            return ChildrenOf(parentFullName).Select(o => o.OrderIndex).DefaultIfEmpty(0).Max() + 1;
        }

        /// <summary>
        /// Stores a new OU under the parent (a root when null), with a new RSID.
        /// </summary>
        protected StoredOU AddStoredOU(string parentFullName, string name, string code, string nameSpace)
        {
            if (string.IsNullOrEmpty(name) || name.Contains("/"))
                throw new RefusedException("An OU needs a name without \"/\".");
            string fullName = parentFullName == null ? name : parentFullName + "/" + name;
            if (FindOU(fullName) != null)
                throw new RefusedException("The OU " + fullName + " already exists.");
            StoredOU ou = new StoredOU();
            ou.OU = new OU(fullName, name);
            ou.OU.Code = code;
            ou.OU.RSID = NewSID(OUSIDPrefix);
            ou.OU.NameSpace = nameSpace;
            ou.ParentFullName = parentFullName;
            ou.OrderIndex = NewOrderIndex(parentFullName);
            _ous[fullName] = ou;
            return ou;
        }

        protected IEnumerable<StoredMember> AllMembers()
        {
            foreach (StoredOU ou in AllOUs())
                foreach (StoredMember member in ou.Members)
                    yield return member;
        }

        protected StoredMember FindMember(string fullName)
        {
            return AllMembers().FirstOrDefault(m => NameCompare.EquName(m.Member.FullName, fullName));
        }

        protected StoredMember FindMemberOrRefuse(string fullName)
        {
            StoredMember member = FindMember(fullName);
            if (member == null)
                throw new RefusedException("No member " + fullName + " is stored.");
            return member;
        }

        /// <summary>
        /// The OU whose member or role has the full name.
        /// </summary>
        protected StoredOU OUOf(string memberOrRoleFullName)
        {
            return _ous.Values.FirstOrDefault(o =>
                o.Members.Exists(m => NameCompare.EquName(m.Member.FullName, memberOrRoleFullName)) ||
                o.Roles.Exists(r => NameCompare.EquName(r.Role.FullName, memberOrRoleFullName)));
        }

        protected StoredRole FindRole(string fullName)
        {
            return AllRoles().FirstOrDefault(r => NameCompare.EquName(r.Role.FullName, fullName));
        }

        /// <summary>
        /// Passes every full name the store keeps (OUs, their parents, members, roles, role
        /// members, supervisors, managed OUs) through map: a rename or a move is one map.
        /// </summary>
        protected void RewriteOrgNames(Func<string, string> map)
        {
            List<StoredOU> all = _ous.Values.ToList();
            _ous.Clear();
            foreach (StoredOU ou in all)
            {
                ou.OU.FullName = map(ou.OU.FullName);
                if (ou.ParentFullName != null)
                    ou.ParentFullName = map(ou.ParentFullName);
                foreach (StoredMember member in ou.Members)
                {
                    member.Member.FullName = map(member.Member.FullName);
                    MapNames(member.FGOUs, map);
                    foreach (Supervisor sup in member.Supervisors)
                        sup.MemberFullName = map(sup.MemberFullName);
                }
                foreach (StoredRole role in ou.Roles)
                {
                    role.Role.FullName = map(role.Role.FullName);
                    MapNames(role.Members, map);
                }
                _ous[ou.OU.FullName] = ou;
            }
        }

        protected static void MapNames(BPMObjectNameCollection names, Func<string, string> map)
        {
            for (int i = 0; i < names.Count; i++)
                names[i] = map(names[i]);
        }

        /// <summary>
        /// A map that moves a full name at or below from to the same place at or below to.
        /// </summary>
        protected static Func<string, string> PrefixMap(string from, string to)
        {
            return name => IsSameOrBelow(name, from) ? to + name.Substring(from.Length) : name;
        }

        /// <summary>
        /// Removes the references (role members, supervisors, managed OUs) to full names that are gone.
        /// </summary>
        protected void DropOrgNames(Func<string, bool> gone)
        {
            foreach (StoredOU ou in _ous.Values)
            {
                foreach (StoredMember member in ou.Members)
                {
                    member.FGOUs.RemoveAll(n => gone(n));
                    member.Supervisors.RemoveAll(sup => gone(sup.MemberFullName));
                }
                foreach (StoredRole role in ou.Roles)
                    role.Members.RemoveAll(n => gone(n));
            }
        }

        protected IEnumerable<StoredRole> AllRoles()
        {
            foreach (StoredOU ou in _ous.Values)
                foreach (StoredRole role in ou.Roles)
                    yield return role;
        }

        /// <summary>
        /// The name of the account, OU or role that has the SID; null when none has it. An
        /// account's SID is the prefix and the account, whether or not a user is stored for it.
        /// </summary>
        protected string OrgNameFromSID(SIDType sidType, string sid)
        {
            if (sid == null)
                return null;
            switch (sidType)
            {
                case SIDType.Account:
                    return sid.StartsWith(AccountSIDPrefix) ? sid.Substring(AccountSIDPrefix.Length) : null;
                case SIDType.OU:
                    foreach (StoredOU ou in _ous.Values)
                        if (NameCompare.EquName(ou.OU.RSID, sid)) return ou.OU.FullName;
                    return null;
                case SIDType.Role:
                    foreach (StoredRole role in AllRoles())
                        if (NameCompare.EquName(role.SID, sid)) return role.Role.FullName;
                    return null;
            }
            return null;
        }

        /// <summary>
        /// The SID of the named account (as its user is stored, whatever the case it is named in),
        /// OU (full name) or role (full name); null when there is none.
        /// </summary>
        protected string OrgSIDFromName(SIDType sidType, string name)
        {
            if (name == null)
                return null;
            switch (sidType)
            {
                case SIDType.Account:
                    User user;
                    return AccountSIDPrefix + (_users.TryGetValue(name, out user) ? user.Account : name);
                case SIDType.OU:
                    StoredOU ou;
                    return _ous.TryGetValue(name, out ou) ? ou.OU.RSID : null;
                case SIDType.Role:
                    foreach (StoredRole role in AllRoles())
                        if (NameCompare.EquName(role.Role.FullName, name)) return role.SID;
                    return null;
            }
            return null;
        }

        /// <summary>
        /// The SIDs of the roles that list the member.
        /// </summary>
        protected BPMObjectNameCollection RoleSIDsOfMember(string memberFullName)
        {
            BPMObjectNameCollection sids = new BPMObjectNameCollection();
            foreach (StoredRole role in AllRoles())
                if (role.Members.Exists(m => NameCompare.EquName(m, memberFullName)))
                    sids.Add(role.SID);
            return sids;
        }
    }
}
