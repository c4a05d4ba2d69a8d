// Stand-in for the BPM server: the organisation and user requests (OUs, members, roles, users),
// answered from the organisation store in OrgStore.cs. Plain rules, not a directory service.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using BPM.Client;

namespace BPMServer
{
    public partial class StandInServer
    {
        partial void RegisterOrgHandlers()
        {
            RegisterOUHandlers();
            RegisterOUContentHandlers();
            RegisterMemberHandlers();
            RegisterRoleAndUserHandlers();
        }

        #region OUs

        private void RegisterOUHandlers()
        {
            Handle(PackageType.CreateOrg, (s, req) =>
            {
                string prefix = Str(req);
                OU ou = Item<OU>(req);
                StoredOU root = AddStoredOU(null, ou.Name, ou.Code, prefix);
                Log(req, F("prefix={0} name={1} code={2}: created root OU {3} ({4})", prefix, ou.Name, ou.Code, root.OU.FullName, root.OU.RSID));
                return Reply(req, root.OU);
            });
            Handle(PackageType.AddOUChild, (s, req) =>
            {
                string parent = Str(req);
                OU ou = Item<OU>(req);
                StoredOU child = AddStoredOU(FindOUOrRefuse(parent).OU.FullName, ou.Name, ou.Code, FindOU(parent).OU.NameSpace);
                Log(req, F("parent={0} name={1} code={2}: created OU {3} ({4}, order {5})", parent, ou.Name, ou.Code, child.OU.FullName, child.OU.RSID, child.OrderIndex));
                return Reply(req, child.OU);
            });
            Handle(PackageType.OpenOU, (s, req) =>
            {
                string name = Str(req);
                StoredOU ou = FindOU(name);
                Log(req, F("{0}: {1}", name, ou == null ? "none, empty Name" : "found"));
                return Reply(req, ou == null ? new OU(name, string.Empty) : ou.OU);
            });
            Handle(PackageType.GetChildren, (s, req) =>
            {
                string name = Str(req);
                OUCollection children = new OUCollection();
                children.AddRange(ChildrenOf(name).Select(o => o.OU));
                Log(req, F("{0}: {1} children", name, children.Count));
                return Reply(req, children);
            });
            Handle(PackageType.UpdateOU, (s, req) =>
            {
                string name = Str(req);
                OU sent = Item<OU>(req);
                StoredOU ou = FindOUOrRefuse(name);
                string was = ou.OU.FullName;
                if (!string.IsNullOrEmpty(sent.Name) && sent.Name != ou.OU.Name)
                    RenameStoredOU(ou, sent.Name);
                ou.OU.Code = sent.Code;
                Log(req, F("{0} name={1} code={2}: stored code, now {3}", was, sent.Name, sent.Code, ou.OU.FullName));
                return Reply(req, ou.OU);
            });
            Handle(PackageType.RenameOU, (s, req) =>
            {
                string name = Str(req);
                string newName = Str(req);
                StoredOU ou = FindOUOrRefuse(name);
                RenameStoredOU(ou, newName);
                Log(req, F("{0} newName={1}: renamed to {2} with all below it", name, newName, ou.OU.FullName));
                return Reply(req, ou.OU);
            });
            Handle(PackageType.DeleteOU, (s, req) =>
            {
                string name = Str(req);
                List<StoredOU> gone = Subtree(FindOUOrRefuse(name));
                foreach (StoredOU ou in gone)
                    _ous.Remove(ou.OU.FullName);
                DropOrgNames(n => IsSameOrBelow(n, name));
                Log(req, F("{0}: deleted {1} OUs with their members and roles", name, gone.Count));
                return Reply(req, gone.Count);
            });
            Handle(PackageType.GetNewOUOrderIndex, (s, req) =>
            {
                string parent = Str(req);
                int index = NewOrderIndex(parent);
                Log(req, F("{0}: {1}", parent, index));
                return Reply(req, index);
            });
            Handle(PackageType.TryGetOUFromCode, (s, req) =>
            {
                string code = Str(req);
                StoredOU ou = string.IsNullOrEmpty(code) ? null : AllOUs().FirstOrDefault(o => NameCompare.EquName(o.OU.Code, code));
                Log(req, F("code={0}: {1}", code, ou == null ? "none" : ou.OU.FullName));
                return Reply(req, ou == null ? new OU(null, string.Empty) : ou.OU);
            });
            Handle(PackageType.GetParentOU, (s, req) =>
            {
                string name = Str(req);
                string level = Str(req);
                StoredOU ou = FindOU(name);
                StoredOU parent = ou == null ? null : AncestorAt(Chain(ou).Take(Chain(ou).Count - 1).ToList(), level);
                Log(req, F("{0} ouLevel={1}: {2}", name, level, parent == null ? "none" : parent.OU.FullName));
                return parent == null ? Reply(req, false) : Reply(req, true, parent.OU);
            });
            Handle(PackageType.GetOUFriendlyFullName, (s, req) =>
            {
                string name = Str(req);
                StoredOU ou = FindOU(name);
                // The names along the chain from the root, joined with "/"; empty for no OU.
                string friendly = ou == null ? string.Empty : string.Join("/", Chain(ou).Select(o => o.OU.Name));
                Log(req, F("{0}: \"{1}\"", name, friendly));
                return Reply(req, friendly);
            });
            Handle(PackageType.GetEmptyExtAttrsTable, (s, req) =>
            {
                string nameSpace = Str(req);
                // The plainest rule: the stand-in stores no attributes beyond the OU's own fields,
                // so the table has one string column for each OU field that holds a value in at
                // least one stored OU of the namespace. No OU in it: a table without columns.
                List<OU> ous = _ous.Values.Select(o => o.OU).Where(o => NameCompare.EquName(o.NameSpace, nameSpace)).ToList();
                DataSet ds = new DataSet("ExtAttrs");
                DataTable table = ds.Tables.Add(string.IsNullOrEmpty(nameSpace) ? "ExtAttrs" : nameSpace);
                foreach (PropertyInfo field in typeof(_OU).GetProperties().Where(p => p.PropertyType == typeof(string)))
                    if (ous.Any(o => !string.IsNullOrEmpty((string)field.GetValue(o))))
                        table.Columns.Add(field.Name, typeof(string));
                StringWriter schema = new StringWriter();
                ds.WriteXmlSchema(schema);
                Log(req, F("{0}: {1} OUs, columns {2}", nameSpace, ous.Count,
                    string.Join(",", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName))));
                return Reply(req, schema.ToString());
            });
            Handle(PackageType.MoveOU, (s, req) =>
            {
                string src = Str(req);
                string tag = Str(req);
                StoredOU ou = FindOUOrRefuse(src);
                StoredOU target = CheckTarget(ou, tag);
                string to = target.OU.FullName + "/" + ou.OU.Name;
                List<StoredOU> moved = Subtree(ou);
                RewriteOrgNames(PrefixMap(ou.OU.FullName, to));
                ou.ParentFullName = target.OU.FullName;
                ou.OrderIndex = NewOrderIndex(target.OU.FullName);
                foreach (StoredOU o in moved)
                    o.OU.NameSpace = target.OU.NameSpace;
                Log(req, F("{0} -> {1}: moved {2} OUs, now {3}", src, tag, moved.Count, to));
                return Reply(req, ou.OU);
            });
            Handle(PackageType.CopyOU, (s, req) =>
            {
                string src = Str(req);
                string tag = Str(req);
                StoredOU ou = FindOUOrRefuse(src);
                StoredOU target = CheckTarget(ou, tag);
                string to = target.OU.FullName + "/" + ou.OU.Name;
                Func<string, string> map = PrefixMap(ou.OU.FullName, to);
                List<StoredOU> copied = Subtree(ou).OrderBy(o => o.OU.FullName.Length).ToList();
                foreach (StoredOU o in copied)
                {
                    StoredOU copy = new StoredOU();
                    copy.OU = new OU(map(o.OU.FullName), o.OU.Name);
                    copy.OU.Code = o.OU.Code;
                    copy.OU.RSID = NewSID(OUSIDPrefix);
                    copy.OU.NameSpace = target.OU.NameSpace;
                    copy.ParentFullName = o == ou ? target.OU.FullName : map(o.ParentFullName);
                    copy.OrderIndex = o == ou ? NewOrderIndex(target.OU.FullName) : o.OrderIndex;
                    copy.Members.AddRange(o.Members.Select(m => CopyMember(m, map(m.Member.FullName), map)));
                    copy.Roles.AddRange(o.Roles.Select(r => CopyRole(r, map(r.Role.FullName), map)));
                    _ous[copy.OU.FullName] = copy;
                }
                Log(req, F("{0} -> {1}: copied {2} OUs as {3}", src, tag, copied.Count, to));
                return Reply(req, FindOU(to).OU);
            });
        }

        /// <summary>
        /// The OU a move or copy goes to: it must exist, not be the OU or below it, and not hold
        /// an OU of the same name already.
        /// </summary>
        private StoredOU CheckTarget(StoredOU ou, string tag)
        {
            StoredOU target = FindOUOrRefuse(tag);
            if (IsSameOrBelow(target.OU.FullName, ou.OU.FullName))
                throw new RefusedException("The OU " + tag + " is " + ou.OU.FullName + " or below it.");
            if (FindOU(target.OU.FullName + "/" + ou.OU.Name) != null)
                throw new RefusedException("The OU " + tag + " already holds an OU named " + ou.OU.Name + ".");
            return target;
        }

        private void RenameStoredOU(StoredOU ou, string newName)
        {
            if (string.IsNullOrEmpty(newName) || newName.Contains("/"))
                throw new RefusedException("An OU needs a name without \"/\".");
            string to = ou.ParentFullName == null ? newName : ou.ParentFullName + "/" + newName;
            StoredOU other = FindOU(to);
            if (other != null && other != ou)
                throw new RefusedException("The OU " + to + " already exists.");
            RewriteOrgNames(PrefixMap(ou.OU.FullName, to));
            ou.OU.Name = newName;
        }

        /// <summary>
        /// The ancestor at the level among the chain (root first). No level: the last of the
        /// chain. A level is a depth counted from the root, which is level 1; none when the chain
        /// doesn't reach that deep.
        /// </summary>
        private static StoredOU AncestorAt(List<StoredOU> chain, string level)
        {
            if (string.IsNullOrEmpty(level))
                return chain.LastOrDefault();
            int depth;
            if (!int.TryParse(level, out depth))
                throw new RefusedException("ouLevel " + level + " is not a depth (the root is 1).");
            return depth >= 1 && depth <= chain.Count ? chain[depth - 1] : null;
        }

        #endregion

        #region an OU's members and roles

        private void RegisterOUContentHandlers()
        {
            Handle(PackageType.AddMember, (s, req) =>
            {
                string ouName = Str(req);
                string import = Str(req);
                Member member = Item<Member>(req);
                User user = Item<User>(req);
                BPMObjectNameCollection fgOUs = Names(req);
                BPMObjectNameCollection fgYWs = Names(req);
                SupervisorCollection sups = SupervisorsArg(req) ?? new SupervisorCollection();
                string account = new[] { member.UserAccount, user.Account, import }.FirstOrDefault(a => !string.IsNullOrEmpty(a));
                User known;
                _users.TryGetValue(account ?? string.Empty, out known);
                string display = member.UserDisplayName ?? user.DisplayName ?? (known == null ? null : known.DisplayName);
                StoredMember added = AddStoredMember(FindOUOrRefuse(ouName), account, display);
                StoreUser(account, user.DisplayName ?? display);
                added.FGOUs.AddRange(fgOUs);
                added.FGYWs.AddRange(fgYWs);
                added.Supervisors.AddRange(sups);
                Log(req, F("ou={0} import={1} account={2} display={3} fgOUs={4} fgYWs={5} supervisors={6}: added member {7} (position {8}) and stored user {2}",
                    ouName, import, account, display, fgOUs.Count, fgYWs.Count, sups.Count, added.Member.FullName, added.PositionId));
                return Reply(req, added.Member);
            });
            Handle(PackageType.AddMemberBySearch, (s, req) =>
            {
                string ouName = Str(req);
                string account = Str(req);
                User known;
                _users.TryGetValue(account ?? string.Empty, out known);
                StoredMember added = AddStoredMember(FindOUOrRefuse(ouName), account, known == null ? null : known.DisplayName);
                if (known == null)
                    StoreUser(account, null);
                Log(req, F("ou={0} account={1}: added member {2} (position {3}){4}", ouName, account, added.Member.FullName, added.PositionId,
                    known == null ? " and stored user " + account : ""));
                return Reply(req, added.Member);
            });
            Handle(PackageType.GetMembers, (s, req) =>
            {
                string name = Str(req);
                MemberCollection members = new MemberCollection();
                StoredOU ou = FindOU(name);
                if (ou != null)
                    members.AddRange(ou.Members.Select(m => m.Member));
                Log(req, F("{0}: {1} members", name, members.Count));
                return Reply(req, members);
            });
            Handle(PackageType.GetRoles, (s, req) =>
            {
                string name = Str(req);
                RoleCollection roles = new RoleCollection();
                StoredOU ou = FindOU(name);
                if (ou != null)
                    roles.AddRange(ou.Roles.Select(r => r.Role));
                Log(req, F("{0}: {1} roles", name, roles.Count));
                return Reply(req, roles);
            });
            Handle(PackageType.AddRole, (s, req) =>
            {
                string ouName = Str(req);
                Role role = Item<Role>(req);
                BPMObjectNameCollection members = Names(req);
                StoredOU ou = FindOUOrRefuse(ouName);
                if (string.IsNullOrEmpty(role.Name))
                    throw new RefusedException("A role needs a name.");
                StoredRole added = new StoredRole();
                added.Role = new Role();
                added.Role.Name = role.Name;
                added.Role.FullName = ou.OU.FullName + "/" + role.Name;
                if (FindRole(added.Role.FullName) != null)
                    throw new RefusedException("The role " + added.Role.FullName + " already exists.");
                added.SID = NewSID(RoleSIDPrefix);
                added.Members.AddRange(members);
                ou.Roles.Add(added);
                Log(req, F("ou={0} name={1} members={2}: added role {3} ({4})", ouName, role.Name, string.Join(",", members), added.Role.FullName, added.SID));
                return Reply(req, added.Role);
            });
            Handle(PackageType.MoveUpMembers, (s, req) => ShiftMembers(req, true));
            Handle(PackageType.MoveDownMembers, (s, req) => ShiftMembers(req, false));
            Handle(PackageType.DeleteOURoleAndMembers, (s, req) =>
            {
                string ouName = Str(req);
                BPMObjectNameCollection roles = Names(req);
                BPMObjectNameCollection members = Names(req);
                StoredOU ou = FindOUOrRefuse(ouName);
                List<string> gone = ou.Roles.Where(r => NamesRole(roles, r)).Select(r => r.Role.FullName)
                    .Concat(ou.Members.Where(m => NamesMember(members, m)).Select(m => m.Member.FullName)).ToList();
                ou.Roles.RemoveAll(r => NamesRole(roles, r));
                ou.Members.RemoveAll(m => NamesMember(members, m));
                DropOrgNames(n => gone.Exists(g => NameCompare.EquName(g, n)));
                Log(req, F("ou={0} roles={1} members={2}: deleted {3}", ouName, string.Join(",", roles), string.Join(",", members), string.Join(",", gone)));
                return Reply(req, gone.Count);
            });
            Handle(PackageType.MoveOURoleAndMembers, (s, req) => MoveOrCopyContent(req, true));
            Handle(PackageType.CopyOURoleAndMembers, (s, req) => MoveOrCopyContent(req, false));
        }

        private StoredMember AddStoredMember(StoredOU ou, string account, string display)
        {
            if (string.IsNullOrEmpty(account))
                throw new RefusedException("A member needs an account.");
            StoredMember added = new StoredMember();
            added.Member = new Member();
            added.Member.FullName = ou.OU.FullName + "/" + account;
            added.Member.UserAccount = account;
            added.Member.UserDisplayName = display;
            if (FindMember(added.Member.FullName) != null)
                throw new RefusedException("The member " + added.Member.FullName + " already exists.");
            added.PositionId = NewPositionId();
            ou.Members.Add(added);
            return added;
        }

        /// <summary>
        /// Stores the user for the account; no display name keeps the one stored before.
        /// </summary>
        private void StoreUser(string account, string displayName)
        {
            User known;
            if (displayName == null && _users.TryGetValue(account, out known))
                displayName = known.DisplayName;
            User user = new User();
            user.Account = account;
            user.DisplayName = displayName;
            _users[account] = user;
        }

        private static bool NamesMember(BPMObjectNameCollection names, StoredMember m)
        {
            return names.Exists(n => NameCompare.EquName(n, m.Member.FullName) || NameCompare.EquName(n, m.Member.UserAccount));
        }

        private static bool NamesRole(BPMObjectNameCollection names, StoredRole r)
        {
            return names.Exists(n => NameCompare.EquName(n, r.Role.FullName) || NameCompare.EquName(n, r.Role.Name));
        }

        /// <summary>
        /// Moves each named member or role (by account, name or full name) one place up or down
        /// past one that isn't named, and replies whether the named ones now fill the top (or the
        /// bottom) of their lists; false when nothing is named.
        /// </summary>
        private Package ShiftMembers(Package req, bool up)
        {
            string ouName = Str(req);
            BPMObjectNameCollection names = Names(req);
            StoredOU ou = FindOU(ouName);
            List<bool?> ends = new List<bool?>();
            if (ou != null)
            {
                ends.Add(Shift(ou.Members, m => NamesMember(names, m), up));
                ends.Add(Shift(ou.Roles, r => NamesRole(names, r), up));
            }
            bool atEnd = ends.Any(e => e.HasValue) && ends.All(e => e != false);
            Log(req, F("ou={0} names={1}: moved {2}, at the {3}: {4}", ouName, string.Join(",", names), up ? "up" : "down", up ? "top" : "bottom", atEnd));
            return Reply(req, atEnd);
        }

        private static bool? Shift<T>(List<T> list, Func<T, bool> picked, bool up)
        {
            int count = list.Count(picked);
            if (count == 0)
                return null;
            int step = up ? -1 : 1;
            for (int k = 0; k < list.Count; k++)
            {
                int i = up ? k : list.Count - 1 - k;
                int j = i + step;
                if (j >= 0 && j < list.Count && picked(list[i]) && !picked(list[j]))
                {
                    T t = list[i];
                    list[i] = list[j];
                    list[j] = t;
                }
            }
            return (up ? list.Take(count) : list.Skip(list.Count - count)).All(picked);
        }

        private Package MoveOrCopyContent(Package req, bool move)
        {
            string src = Str(req);
            string tag = Str(req);
            BPMObjectNameCollection roles = Names(req);
            BPMObjectNameCollection members = Names(req);
            StoredOU from = FindOUOrRefuse(src);
            StoredOU to = FindOUOrRefuse(tag);
            List<StoredRole> pickedRoles = from.Roles.Where(r => NamesRole(roles, r)).ToList();
            List<StoredMember> pickedMembers = from.Members.Where(m => NamesMember(members, m)).ToList();
            List<string> done = new List<string>();
            foreach (StoredRole r in pickedRoles)
                if (to.Roles.Exists(o => NameCompare.EquName(o.Role.Name, r.Role.Name)))
                    throw new RefusedException("The OU " + tag + " already has a role " + r.Role.Name + ".");
            foreach (StoredMember m in pickedMembers)
                if (to.Members.Exists(o => NameCompare.EquName(o.Member.UserAccount, m.Member.UserAccount)))
                    throw new RefusedException("The OU " + tag + " already has a member " + m.Member.UserAccount + ".");
            foreach (StoredRole r in pickedRoles)
            {
                string newName = to.OU.FullName + "/" + r.Role.Name;
                if (move)
                {
                    from.Roles.Remove(r);
                    to.Roles.Add(r);
                    RewriteOrgNames(ExactMap(r.Role.FullName, newName));
                }
                else
                    to.Roles.Add(CopyRole(r, newName, n => n));
                done.Add(newName);
            }
            foreach (StoredMember m in pickedMembers)
            {
                string newName = to.OU.FullName + "/" + m.Member.UserAccount;
                if (move)
                {
                    from.Members.Remove(m);
                    to.Members.Add(m);
                    RewriteOrgNames(ExactMap(m.Member.FullName, newName));
                }
                else
                    to.Members.Add(CopyMember(m, newName, n => n));
                done.Add(newName);
            }
            Log(req, F("{0} -> {1} roles={2} members={3}: {4} {5}", src, tag, string.Join(",", roles), string.Join(",", members),
                move ? "moved, now" : "copied as", string.Join(",", done)));
            return Reply(req, done.Count);
        }

        private static Func<string, string> ExactMap(string from, string to)
        {
            return n => NameCompare.EquName(n, from) ? to : n;
        }

        /// <summary>
        /// A copy under the new full name with a new position id; its lists pass through map.
        /// </summary>
        private StoredMember CopyMember(StoredMember m, string fullName, Func<string, string> map)
        {
            StoredMember copy = new StoredMember();
            copy.Member = new Member();
            copy.Member.FullName = fullName;
            copy.Member.UserAccount = m.Member.UserAccount;
            copy.Member.UserDisplayName = m.Member.UserDisplayName;
            copy.PositionId = NewPositionId();
            copy.FGOUs.AddRange(m.FGOUs.Select(map));
            copy.FGYWs.AddRange(m.FGYWs);
            foreach (Supervisor sup in m.Supervisors)
                copy.Supervisors.Add(new Supervisor { MemberFullName = map(sup.MemberFullName) });
            return copy;
        }

        /// <summary>
        /// A copy under the new full name with a new SID; its members pass through map.
        /// </summary>
        private static StoredRole CopyRole(StoredRole r, string fullName, Func<string, string> map)
        {
            StoredRole copy = new StoredRole();
            copy.Role = new Role();
            copy.Role.Name = r.Role.Name;
            copy.Role.FullName = fullName;
            copy.SID = NewSID(RoleSIDPrefix);
            copy.Members.AddRange(r.Members.Select(map));
            return copy;
        }

        #endregion

        #region members

        private void RegisterMemberHandlers()
        {
            Handle(PackageType.OU_GetMember, (s, req) =>
            {
                string name = Str(req);
                StoredMember m = FindMember(name);
                Log(req, F("{0}: {1}", name, m == null ? "none, empty account" : "found"));
                return Reply(req, m == null ? new Member { FullName = name, UserAccount = string.Empty, UserDisplayName = string.Empty } : m.Member);
            });
            Handle(PackageType.OU_GetMember4Exists, (s, req) =>
            {
                string name = Str(req);
                StoredMember m = FindMember(name);
                Log(req, F("{0}: {1}", name, m == null ? "none" : "found"));
                return m == null ? Reply(req, false) : Reply(req, true, m.Member);
            });
            Handle(PackageType.OU_GetMember4PosId, (s, req) =>
            {
                int positionId = Int(req);
                StoredMember m = AllMembers().FirstOrDefault(o => o.PositionId == positionId);
                Log(req, F("position {0}: {1}", positionId, m == null ? "none" : m.Member.FullName));
                return m == null ? Reply(req, false) : Reply(req, true, m.Member);
            });
            Handle(PackageType.OU_UpdateMember, (s, req) =>
            {
                string ouName = Str(req);
                string orgName = Str(req);
                Member member = Item<Member>(req);
                User user = Item<User>(req);
                BPMObjectNameCollection fgOUs = NamesOrNull(req);
                BPMObjectNameCollection fgYWs = NamesOrNull(req);
                SupervisorCollection sups = SupervisorsArg(req);
                StoredMember m = FindMemberOrRefuse(orgName);
                StoredOU from = OUOf(m.Member.FullName);
                StoredOU to = FindOUOrRefuse(ouName);
                string account = string.IsNullOrEmpty(member.UserAccount) ? m.Member.UserAccount : member.UserAccount;
                string newName = to.OU.FullName + "/" + account;
                StoredMember other = FindMember(newName);
                if (other != null && other != m)
                    throw new RefusedException("The member " + newName + " already exists.");
                if (from != to)
                {
                    from.Members.Remove(m);
                    to.Members.Add(m);
                }
                RewriteOrgNames(ExactMap(m.Member.FullName, newName));
                m.Member.UserAccount = account;
                if (member.UserDisplayName != null)
                    m.Member.UserDisplayName = member.UserDisplayName;
                if (!string.IsNullOrEmpty(user.Account) || user.DisplayName != null || !_users.ContainsKey(account))
                    StoreUser(account, user.DisplayName ?? m.Member.UserDisplayName);
                // A list sent as null keeps what is stored.
                if (fgOUs != null) { m.FGOUs.Clear(); m.FGOUs.AddRange(fgOUs); }
                if (fgYWs != null) { m.FGYWs.Clear(); m.FGYWs.AddRange(fgYWs); }
                if (sups != null) { m.Supervisors.Clear(); m.Supervisors.AddRange(sups); }
                Log(req, F("ou={0} member={1} account={2} display={3} fgOUs={4} fgYWs={5} supervisors={6}: now {7}", ouName, orgName, member.UserAccount,
                    member.UserDisplayName, Count(fgOUs), Count(fgYWs), sups == null ? "null" : sups.Count.ToString(), newName));
                return Reply(req, m.Member);
            });
            Handle(PackageType.OU_GetFGOUs, (s, req) =>
            {
                string name = Str(req);
                StoredMember m = FindMember(name);
                OUCollection ous = new OUCollection();
                if (m != null)
                    ous.AddRange(m.FGOUs.Select(FindOU).Where(o => o != null).Select(o => o.OU));
                Log(req, F("{0}: {1} OUs", name, ous.Count));
                return Reply(req, ous);
            });
            Handle(PackageType.OU_GetFGYWs, (s, req) =>
            {
                string name = Str(req);
                StoredMember m = FindMember(name);
                BPMObjectNameCollection yws = m == null ? new BPMObjectNameCollection() : m.FGYWs;
                Log(req, F("{0}: {1}", name, string.Join(",", yws)));
                return Reply(req, yws);
            });
            Handle(PackageType.OU_GetSupervisors, (s, req) =>
            {
                string name = Str(req);
                StoredMember m = FindMember(name);
                SupervisorCollection sups = m == null ? new SupervisorCollection() : m.Supervisors;
                Log(req, F("{0}: {1}", name, string.Join(",", sups.Select(o => o.MemberFullName))));
                return Reply(req, sups);
            });
            Handle(PackageType.OU_SetSupervisors, (s, req) =>
            {
                string name = Str(req);
                SupervisorCollection sups = SupervisorsArg(req) ?? new SupervisorCollection();
                StoredMember m = FindMemberOrRefuse(name);
                m.Supervisors.Clear();
                m.Supervisors.AddRange(sups);
                Log(req, F("{0}: supervisors now {1}", name, string.Join(",", sups.Select(o => o.MemberFullName))));
                return Reply(req, sups.Count);
            });
            Handle(PackageType.OU_GetDirectXSs, (s, req) =>
            {
                string name = Str(req);
                DirectXSCollection xss = new DirectXSCollection();
                xss.AddRange(AllMembers().Where(m => m.Supervisors.Exists(o => NameCompare.EquName(o.MemberFullName, name)))
                    .Select(m => new DirectXS { MemberFullName = m.Member.FullName }));
                Log(req, F("{0}: {1}", name, string.Join(",", xss.Select(o => o.MemberFullName))));
                return Reply(req, xss);
            });
            Handle(PackageType.OU_GetParentOU, (s, req) =>
            {
                string name = Str(req);
                string level = Str(req);
                StoredOU ou = OUOf(name);
                StoredOU parent = ou == null ? null : AncestorAt(Chain(ou), level);
                Log(req, F("{0} ouLevel={1}: {2}", name, level, parent == null ? "none, empty Name" : parent.OU.FullName));
                return Reply(req, parent == null ? new OU(null, string.Empty) : parent.OU);
            });
        }

        /// <summary>
        /// A supervisor list argument; null when it was sent as null (a segment holding a null,
        /// which the count read rejects).
        /// </summary>
        private static SupervisorCollection SupervisorsArg(Package req)
        {
            SupervisorCollection sups = new SupervisorCollection();
            try { req.Read(sups); }
            catch (InvalidDataException) { return null; }
            return sups;
        }

        private static BPMObjectNameCollection NamesOrNull(Package req)
        {
            BPMObjectNameCollection names = null;
            req.ReadSegment().Read(ref names);
            return names;
        }

        private static string Count(BPMObjectNameCollection names)
        {
            return names == null ? "null" : names.Count.ToString();
        }

        #endregion

        #region roles and users

        private void RegisterRoleAndUserHandlers()
        {
            Handle(PackageType.GetRole, (s, req) =>
            {
                string name = Str(req);
                StoredRole r = FindRole(name);
                Log(req, F("{0}: {1}", name, r == null ? "none, empty Name" : "found"));
                return Reply(req, r == null ? new Role { Name = string.Empty, FullName = name } : r.Role);
            });
            Handle(PackageType.GetRoleMembers, (s, req) =>
            {
                string name = Str(req);
                StoredRole r = FindRole(name);
                MemberCollection members = new MemberCollection();
                if (r != null)
                    members.AddRange(r.Members.Select(FindMember).Where(m => m != null).Select(m => m.Member));
                Log(req, F("{0}: {1}", name, string.Join(",", members.Select(m => m.FullName))));
                return Reply(req, members);
            });
            Handle(PackageType.GetRoleParentOU, (s, req) =>
            {
                string name = Str(req);
                StoredOU ou = FindRole(name) == null ? null : OUOf(name);
                Log(req, F("{0}: {1}", name, ou == null ? "none, empty Name" : ou.OU.FullName));
                return Reply(req, ou == null ? new OU(null, string.Empty) : ou.OU);
            });
            Handle(PackageType.UpdateRole, (s, req) =>
            {
                string orgName = Str(req);
                Role role = Item<Role>(req);
                BPMObjectNameCollection members = NamesOrNull(req);
                StoredRole r = FindRole(orgName);
                if (r == null)
                    throw new RefusedException("No role " + orgName + " is stored.");
                StoredOU ou = OUOf(r.Role.FullName);
                if (!string.IsNullOrEmpty(role.Name) && role.Name != r.Role.Name)
                {
                    string newName = ou.OU.FullName + "/" + role.Name;
                    if (FindRole(newName) != null && FindRole(newName) != r)
                        throw new RefusedException("The role " + newName + " already exists.");
                    RewriteOrgNames(ExactMap(r.Role.FullName, newName));
                    r.Role.Name = role.Name;
                }
                // Members sent as null keep what is stored.
                if (members != null) { r.Members.Clear(); r.Members.AddRange(members); }
                Log(req, F("{0} name={1} members={2}: now {3} with members {4}", orgName, role.Name,
                    members == null ? "null" : string.Join(",", members), r.Role.FullName, string.Join(",", r.Members)));
                return Reply(req, r.Role);
            });
            Handle(PackageType.GetUser, (s, req) =>
            {
                string account = Str(req);
                User user;
                _users.TryGetValue(account ?? string.Empty, out user);
                Log(req, F("{0}: {1}", account, user == null ? "none, empty Account" : "found"));
                return Reply(req, user ?? new User { Account = string.Empty, DisplayName = string.Empty });
            });
            Handle(PackageType.TryGetUser, (s, req) =>
            {
                string account = Str(req);
                User user;
                _users.TryGetValue(account ?? string.Empty, out user);
                Log(req, F("{0}: {1}", account, user == null ? "none" : "found"));
                return user == null ? Reply(req, false) : Reply(req, true, user);
            });
        }

        #endregion

        private static string F(string format, params object[] args)
        {
            return string.Format(format, args);
        }
    }
}
