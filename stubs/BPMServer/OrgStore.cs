// Stand-in for the BPM server: the organisation store (OUs with their members and roles, and
// users) and the SID look-ups that security requests make in it.
using System;
using System.Collections.Generic;
using BPM.Client;

namespace BPMServer
{
    public class StoredOU
    {
        public OU OU;
        public string ParentFullName;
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
        /// The SID of the named account, OU (full name) or role (full name); null when there is none.
        /// </summary>
        protected string OrgSIDFromName(SIDType sidType, string name)
        {
            if (name == null)
                return null;
            switch (sidType)
            {
                case SIDType.Account:
                    return AccountSIDPrefix + name;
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
