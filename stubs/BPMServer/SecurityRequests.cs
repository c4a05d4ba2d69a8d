// Stand-in for the BPM server: security groups, resource ACLs, record ACLs, the permission checks
// made against them, the self-service settings and table versions. It keeps what the requests
// store in memory; it is not the product's security engine.
using System;
using System.Collections.Generic;
using System.Linq;
using BPM.Client;
using BPM.Client.Security;

namespace BPMServer
{
    public class StoredGroup
    {
        public string Name;
        public string SID;
        public SIDPairCollection Members = new SIDPairCollection();
    }

    public partial class StandInServer
    {
        /// <summary>
        /// Security groups by name.
        /// </summary>
        private readonly Dictionary<string, StoredGroup> _groups = new Dictionary<string, StoredGroup>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Resource ACLs by RSID.
        /// </summary>
        private readonly Dictionary<string, ACL> _acls = new Dictionary<string, ACL>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Record ACLs by RecordKey(data source, table, key).
        /// </summary>
        private readonly Dictionary<string, RDACL> _recordAcls = new Dictionary<string, RDACL>(StringComparer.OrdinalIgnoreCase);
        private int _lastRecordAceId;

        private AccountSelfServicesSetting _accountSelfServices = new AccountSelfServicesSetting();
        private UserInfoSelfMantSetting _userInfoSelfMant = new UserInfoSelfMantSetting();
        private readonly Dictionary<string, int> _tableVersions = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The RSID under which SaveACL stores a resource named only by its type and name.
        /// </summary>
        public static string ResourceRSID(SecurityResType resType, string resName)
        {
            return "S_" + resType + "_" + resName;
        }

        /// <summary>
        /// The RSID of the ACL that CheckTaskAccessPermision checks for a task.
        /// </summary>
        public static string TaskRSID(int taskId)
        {
            return "S_Task_" + taskId;
        }

        /// <summary>
        /// Adds an entry allowing Read to the task's ACL.
        /// </summary>
        private void GrantRead(StoredTask task, SIDType sidType, string sid)
        {
            ACL acl = StoredACL(TaskRSID(task.TaskID));
            URACE ace = new URACE { SIDType = sidType, SID = sid };
            ace.AllowPermision.Add(BPMPermision.Read.ToString());
            acl.ACEs.Add(ace);
            _acls[acl.RSID] = acl;
        }

        /// <summary>
        /// Whether the account owns the task, or owns or handled one of its steps.
        /// </summary>
        private bool TakesPart(int taskId, string account)
        {
            StoredTask task;
            return _tasks.TryGetValue(taskId, out task) && (NameCompare.EquName(task.OwnerAccount, account)
                || task.Steps.Exists(st => NameCompare.EquName(st.Step.OwnerAccount, account) || NameCompare.EquName(st.Step.HandlerAccount, account)));
        }

        private static string RecordKey(string dataSource, string table, string key)
        {
            return (dataSource ?? "") + "\n" + table + "\n" + key;
        }

        /// <summary>
        /// A stored group's SID; a built-in group's RSID when no group of that name is stored.
        /// </summary>
        private string GroupSID(string name)
        {
            StoredGroup group;
            if (name != null && _groups.TryGetValue(name, out group))
                return group.SID;
            string rsid;
            GroupManager.IsSystemGroupName(name, out rsid);
            return rsid;
        }

        private StoredGroup FindGroup(string name)
        {
            StoredGroup group;
            if (name == null || !_groups.TryGetValue(name, out group))
                throw new RefusedException("No security group named " + name + ".");
            return group;
        }

        /// <summary>
        /// The account's own SID, the SIDs of the OUs where it is a member and of the roles those
        /// members hold, and the SIDs of the groups that list any of these.
        /// </summary>
        protected SecurityToken TokenOf(string account)
        {
            SecurityToken token = new SecurityToken();
            string own = OrgSIDFromName(SIDType.Account, account);
            if (own == null)
                return token;
            List<SIDPair> pairs = new List<SIDPair> { new SIDPair(SIDType.Account, own) };
            foreach (StoredOU ou in _ous.Values.OrderBy(o => o.OU.FullName))
                foreach (StoredMember member in ou.Members)
                {
                    if (!NameCompare.EquName(member.Member.UserAccount, account))
                        continue;
                    pairs.Add(new SIDPair(SIDType.OU, ou.OU.RSID));
                    foreach (string role in RoleSIDsOfMember(member.Member.FullName))
                        pairs.Add(new SIDPair(SIDType.Role, role));
                }
            List<SIDPair> listed = new List<SIDPair>(pairs);
            foreach (StoredGroup group in _groups.Values.OrderBy(g => g.Name))
                if (group.Members.Exists(p => p != null && listed.Exists(t => t.SIDType == p.SIDType && NameCompare.EquName(t.SID, p.SID))))
                    pairs.Add(new SIDPair(SIDType.Group, group.SID));
            foreach (SIDPair pair in pairs)
                if (!token.SIDs.Contains(pair.SID))
                {
                    token.SIDs.Add(pair.SID);
                    token.SIDPairs.Add(pair);
                }
            return token;
        }

        private ACL StoredACL(string rsid)
        {
            ACL acl;
            if (rsid != null && _acls.TryGetValue(rsid, out acl))
                return acl;
            return new ACL { RSID = rsid };
        }

        /// <summary>
        /// A copy of an item, made by packing it and reading it back.
        /// </summary>
        private static T Copy<T>(T item) where T : BPM.IPackableItem, new()
        {
            Package pkg = new Package(PackageType.SaveACL);
            pkg.Write(item);
            T copy = new T();
            copy.Read(pkg);
            return copy;
        }

        /// <summary>
        /// The inheritable entries of the ACL, copied with Inherited = true.
        /// </summary>
        private static List<URACE> InheritedCopies(ACL from)
        {
            List<URACE> copies = new List<URACE>();
            foreach (URACE ace in from.ACEs)
            {
                if (!ace.Inheritable)
                    continue;
                URACE copy = Copy(ace);
                copy.Inherited = true;
                copies.Add(copy);
            }
            return copies;
        }

        /// <summary>
        /// A record entry as the server makes one: ID, CreateDate and CreateBy have no setters, so it
        /// is read from a segment laid out as RDACE.Write lays it out.
        /// </summary>
        private RDACE NewRecordACE(string table, string key, SIDType sidType, string sid, string perm,
            bool leadershipToken, bool publicByUser, string createBy, string comments)
        {
            Package pkg = new Package(PackageType.PublicForRD);
            pkg.BeginSegment();
            pkg.Write(++_lastRecordAceId);
            pkg.Write(table);
            pkg.Write(key);
            pkg.WriteIEnum(sidType);
            pkg.Write(sid);
            pkg.Write(perm);
            pkg.Write(leadershipToken);
            pkg.Write(publicByUser);
            pkg.Write(DateTime.Now);
            pkg.Write(createBy);
            pkg.Write(comments);
            pkg.EndSegment();
            RDACE ace = new RDACE();
            ace.Read(pkg);
            return ace;
        }

        private RDACL StoredRecordACL(string dataSource, string table, string key, bool create)
        {
            RDACL acl;
            if (_recordAcls.TryGetValue(RecordKey(dataSource, table, key), out acl))
                return acl;
            acl = new RDACL(table, key);
            if (create)
                _recordAcls[RecordKey(dataSource, table, key)] = acl;
            return acl;
        }

        /// <summary>
        /// Gives each owner account an entry for each permission the resource ACL allows anyone;
        /// entries already there are kept. Returns how many were added.
        /// </summary>
        private int AddOwnerEntries(RDACL record, ACL resource, BPMObjectNameCollection owners, string by)
        {
            int added = 0;
            foreach (string perm in resource.ACEs.SelectMany(a => a.AllowPermision).Distinct(StringComparer.OrdinalIgnoreCase).ToList())
                foreach (string owner in owners)
                {
                    string sid = OrgSIDFromName(SIDType.Account, owner);
                    if (record.ACEs.TryGetItem(sid, perm) != null)
                        continue;
                    record.ACEs.Add(NewRecordACE(record.TableName, record.Key, SIDType.Account, sid, perm, false, false, by, null));
                    added++;
                }
            return added;
        }

        private static string Text(IEnumerable<string> names)
        {
            return names == null ? "" : string.Join(",", names);
        }

        private static string Text(SIDPairCollection sids)
        {
            return string.Join(",", sids.Select(p => p.SIDType + ":" + p.SID));
        }

        partial void RegisterSecurityHandlers()
        {
            RegisterGroupHandlers();
            RegisterACLHandlers();
            RegisterSIDHandlers();
            RegisterRecordHandlers();
            RegisterSettingHandlers();
        }

        private void RegisterGroupHandlers()
        {
            Handle(PackageType.GetSecurityGroups, (s, req) =>
            {
                SecurityGroupCollection groups = new SecurityGroupCollection();
                foreach (StoredGroup group in _groups.Values.OrderBy(g => g.Name))
                    groups.Add(new SecurityGroup { GroupName = group.Name, SID = group.SID });
                Log(req, "gave " + groups.Count + " groups");
                return Reply(req, groups);
            });
            Handle(PackageType.GetSecurityGroupNames, (s, req) =>
            {
                BPMObjectNameCollection names = new BPMObjectNameCollection();
                names.AddRange(_groups.Keys.OrderBy(n => n));
                Log(req, "gave " + Text(names));
                return Reply(req, names);
            });
            Handle(PackageType.GetSecurityGroupSIDs, (s, req) =>
            {
                string name = Str(req);
                StoredGroup group;
                SIDPairCollection sids = name != null && _groups.TryGetValue(name, out group) ? group.Members : new SIDPairCollection();
                Log(req, string.Format("name={0}: gave {1}", name, Text(sids)));
                return Reply(req, sids);
            });
            Handle(PackageType.AddSecurityGroup, (s, req) =>
            {
                string name = Str(req);
                SIDPairCollection sids = new SIDPairCollection();
                req.Read(sids);
                if (string.IsNullOrEmpty(name) || _groups.ContainsKey(name))
                    throw new RefusedException("A security group named " + name + " already exists or the name is empty.");
                string sid;
                if (!GroupManager.IsSystemGroupName(name, out sid))
                    sid = "S_GS_" + Guid.NewGuid().ToString().ToUpperInvariant();
                _groups[name] = new StoredGroup { Name = name, SID = sid, Members = sids };
                Log(req, string.Format("name={0} sids={1}: added with SID {2}", name, Text(sids), sid));
                return Reply(req);
            });
            Handle(PackageType.UpdateSecurityGroup, (s, req) =>
            {
                string name = Str(req);
                SIDPairCollection sids = new SIDPairCollection();
                req.Read(sids);
                FindGroup(name).Members = sids;
                Log(req, string.Format("name={0} sids={1}: members replaced", name, Text(sids)));
                return Reply(req);
            });
            Handle(PackageType.RenameSecurityGroup, (s, req) =>
            {
                string name = Str(req);
                string newName = Str(req);
                StoredGroup group = FindGroup(name);
                if (string.IsNullOrEmpty(newName) || (_groups.ContainsKey(newName) && !NameCompare.EquName(name, newName)))
                    throw new RefusedException("A security group named " + newName + " already exists or the name is empty.");
                _groups.Remove(name);
                group.Name = newName;
                _groups[newName] = group;
                Log(req, string.Format("name={0} newName={1}: renamed, SID {2} kept", name, newName, group.SID));
                return Reply(req, group.Name);
            });
            Handle(PackageType.DeleteSecurityGroup, (s, req) =>
            {
                string name = Str(req);
                FindGroup(name);
                _groups.Remove(name);
                Log(req, "name=" + name + ": deleted");
                return Reply(req);
            });
            Handle(PackageType.GetSecurityGroupDefByGroupName, (s, req) =>
            {
                string name = Str(req);
                StoredGroup group;
                string groupName = name != null && _groups.TryGetValue(name, out group) ? group.Name : name;
                string sid = GroupSID(name);
                Log(req, string.Format("name={0}: gave SID {1}", name, sid ?? "(none)"));
                return Reply(req, new SecurityGroup { GroupName = groupName, SID = sid });
            });
        }

        private void RegisterACLHandlers()
        {
            Handle(PackageType.GetObjectACL, (s, req) =>
            {
                string rsid = Str(req);
                string type = Str(req);
                string nameSpace = Str(req);
                ACL acl = StoredACL(rsid);
                Log(req, string.Format("rsid={0} type={1} nameSpace={2}: gave {3} entries", rsid, type, nameSpace, acl.ACEs.Count));
                return Reply(req, acl);
            });
            Handle(PackageType.GenInheriACL, (s, req) =>
            {
                string from = Str(req);
                string type = Str(req);
                string nameSpace = Str(req);
                ACL acl = new ACL();
                acl.ACEs.AddRange(InheritedCopies(StoredACL(from)));
                Log(req, string.Format("from={0} type={1} nameSpace={2}: gave {3} inherited entries, saved nothing", from, type, nameSpace, acl.ACEs.Count));
                return Reply(req, acl);
            });
            Handle(PackageType.AddInheri, (s, req) =>
            {
                string from = Str(req);
                string rsid = Str(req);
                if (string.IsNullOrEmpty(rsid))
                    throw new RefusedException("No RSID to inherit into.");
                ACL target = StoredACL(rsid);
                target.ACEs.RemoveAll(a => a.Inherited);
                List<URACE> copies = InheritedCopies(StoredACL(from));
                target.ACEs.AddRange(copies);
                _acls[rsid] = target;
                Log(req, string.Format("from={0} rsid={1}: {2} inherited entries replace the old ones, {3} entries now", from, rsid, copies.Count, target.ACEs.Count));
                return Reply(req);
            });
            Handle(PackageType.SaveACL, (s, req) =>
            {
                SecurityResType resType = EnumArg<SecurityResType>(req);
                string resName = Str(req);
                string rsid = Str(req);
                ACL acl = Item<ACL>(req);
                string key = rsid ?? ResourceRSID(resType, resName);
                acl.RSID = key;
                _acls[key] = acl;
                Log(req, string.Format("resType={0} resName={1} rsid={2}: stored {3} entries under {4}", resType, resName, rsid, acl.ACEs.Count, key));
                return Reply(req);
            });
            Handle(PackageType.CheckPermisionByRSID, (s, req) =>
            {
                string rsid = Str(req);
                Str(req);
                Str(req);
                BPMPermision perm = EnumArg<BPMPermision>(req);
                bool allowed = StoredACL(rsid).HasPermision(TokenOf(s.Account), perm.ToString());
                Log(req, string.Format("rsid={0} perm={1} account={2}: {3}", rsid, perm, s.Account, allowed));
                return Reply(req, allowed);
            });
            Handle(PackageType.CheckTaskAccessPermision, (s, req) =>
            {
                int taskId = Int(req);
                BPMPermision perm = EnumArg<BPMPermision>(req);
                string account = Str(req);
                bool takesPart = perm == BPMPermision.Read && TakesPart(taskId, account);
                bool allowed = takesPart || StoredACL(TaskRSID(taskId)).HasPermision(TokenOf(account), perm.ToString());
                Log(req, string.Format("task={0} perm={1} account={2}: {3} {4}", taskId, perm, account, allowed, takesPart ? "as one who takes part" : "by ACL " + TaskRSID(taskId)));
                return Reply(req, allowed);
            });
        }

        private void RegisterSIDHandlers()
        {
            Handle(PackageType.TryGetObjectNameFromSID, (s, req) =>
            {
                SIDType sidType = EnumArg<SIDType>(req);
                string sid = Str(req);
                string name;
                if (sidType == SIDType.Group)
                {
                    StoredGroup group = _groups.Values.FirstOrDefault(g => NameCompare.EquName(g.SID, sid));
                    name = group == null ? null : group.Name;
                    foreach (string builtIn in new[] { "Administrators", "Everyone", "EnterpriseManagerUsers", "OrganizationManagerUsers" })
                        if (name == null && NameCompare.EquName(GroupSID(builtIn), sid))
                            name = builtIn;
                }
                else
                    name = OrgNameFromSID(sidType, sid);
                Log(req, string.Format("sidType={0} sid={1}: gave {2}", sidType, sid, name ?? "null"));
                return Reply(req, name);
            });
            Handle(PackageType.GetSIDFromObjectName, (s, req) =>
            {
                SIDType sidType = EnumArg<SIDType>(req);
                string name = Str(req);
                string sid = sidType == SIDType.Group ? GroupSID(name) : OrgSIDFromName(sidType, name);
                Log(req, string.Format("sidType={0} name={1}: gave {2}", sidType, name, sid ?? "null"));
                return Reply(req, sid);
            });
            Handle(PackageType.GetMemberRoleSIDs, (s, req) =>
            {
                string member = Str(req);
                BPMObjectNameCollection sids = RoleSIDsOfMember(member);
                Log(req, string.Format("member={0}: gave {1}", member, Text(sids)));
                return Reply(req, sids);
            });
            Handle(PackageType.GetSecurityIdentity, (s, req) =>
            {
                string account = Str(req);
                SecurityToken token = TokenOf(account);
                Log(req, string.Format("account={0}: gave {1}", account, Text(token.SIDs)));
                return Reply(req, token.SIDs, token.SIDPairs);
            });
        }

        private void RegisterRecordHandlers()
        {
            Handle(PackageType.GenRecordACL, (s, req) =>
            {
                string dataSource = Str(req);
                string rsid = Str(req);
                string table = Str(req);
                string key = Str(req);
                BPMObjectNameCollection owners = Names(req);
                ACL resource = StoredACL(rsid);
                RDACL record = new RDACL(table, key);
                foreach (URACE ace in resource.ACEs)
                    foreach (string perm in ace.AllowPermision)
                        if (!ace.DenyPermision.Contains(perm))
                            record.ACEs.Add(NewRecordACE(table, key, ace.SIDType, ace.SID, perm,
                                ace.LeadershipTokenPermision.Contains(perm), false, s.Account, null));
                AddOwnerEntries(record, resource, owners, s.Account);
                _recordAcls[RecordKey(dataSource, table, key)] = record;
                Log(req, string.Format("dataSource={0} rsid={1} table={2} key={3} owners={4}: record ACL made with {5} entries",
                    dataSource, rsid, table, key, Text(owners), record.ACEs.Count));
                return Reply(req);
            });
            Handle(PackageType.PublicOwnerForRD, (s, req) =>
            {
                string dataSource = Str(req);
                string rsid = Str(req);
                string table = Str(req);
                string key = Str(req);
                BPMObjectNameCollection owners = Names(req);
                int added = AddOwnerEntries(StoredRecordACL(dataSource, table, key, true), StoredACL(rsid), owners, s.Account);
                Log(req, string.Format("dataSource={0} rsid={1} table={2} key={3} owners={4}: {5} entries added",
                    dataSource, rsid, table, key, Text(owners), added));
                return Reply(req);
            });
            Handle(PackageType.PublicForRD, (s, req) =>
            {
                string dataSource = Str(req);
                string table = Str(req);
                string key = Str(req);
                bool leadershipToken = Bool(req);
                string comments = Str(req);
                SIDPairCollection sids = new SIDPairCollection();
                req.Read(sids);
                BPMObjectNameCollection perms = Names(req);
                RDACL record = StoredRecordACL(dataSource, table, key, true);
                int added = 0;
                foreach (SIDPair sid in sids)
                    foreach (string perm in perms)
                    {
                        RDACE old = record.ACEs.TryGetItem(sid.SID, perm);
                        if (old != null)
                            record.ACEs.Remove(old);
                        record.ACEs.Add(NewRecordACE(table, key, sid.SIDType, sid.SID, perm, leadershipToken, true, s.Account, comments));
                        added++;
                    }
                Log(req, string.Format("dataSource={0} table={1} key={2} leadershipToken={3} comments={4} sids={5} perms={6}: {7} entries set",
                    dataSource, table, key, leadershipToken, comments, Text(sids), Text(perms), added));
                return Reply(req);
            });
            Handle(PackageType.LoadRecordACL, (s, req) =>
            {
                string dataSource = Str(req);
                string table = Str(req);
                string key = Str(req);
                RDACL record = StoredRecordACL(dataSource, table, key, false);
                Log(req, string.Format("dataSource={0} table={1} key={2}: gave {3} entries", dataSource, table, key, record.ACEs.Count));
                return Reply(req, record);
            });
            Handle(PackageType.SaveRecordACL, (s, req) =>
            {
                string dataSource = Str(req);
                string table = Str(req);
                string key = Str(req);
                RDACL record = Item<RDACL>(req);
                record.TableName = table;
                record.Key = key;
                _recordAcls[RecordKey(dataSource, table, key)] = record;
                Log(req, string.Format("dataSource={0} table={1} key={2}: stored {3} entries", dataSource, table, key, record.ACEs.Count));
                return Reply(req);
            });
            Handle(PackageType.CheckRecordPerm, (s, req) =>
            {
                string dataSource = Str(req);
                string table = Str(req);
                string key = Str(req);
                BPMObjectNameCollection perms = Names(req);
                RDACL record = StoredRecordACL(dataSource, table, key, false);
                SecurityToken token = TokenOf(s.Account);
                bool[] answers = perms.Select(p => record.ACEs.Exists(a => NameCompare.EquName(a.Permision, p) && token.ContainsSID(a.SID))).ToArray();
                Log(req, string.Format("dataSource={0} table={1} key={2} perms={3} account={4}: {5}",
                    dataSource, table, key, Text(perms), s.Account, string.Join(",", answers)));
                return Reply(req, answers);
            });
        }

        private void RegisterSettingHandlers()
        {
            Handle(PackageType.AccountSelfServicesSettingGet, (s, req) =>
            {
                Log(req, string.Format("gave UseExclude={0} fields={1}", _accountSelfServices.UseExclude, Text(_accountSelfServices.Fields)));
                return Reply(req, _accountSelfServices);
            });
            Handle(PackageType.AccountSelfServicesSettingPut, (s, req) =>
            {
                _accountSelfServices = Item<AccountSelfServicesSetting>(req);
                Log(req, string.Format("UseExclude={0} fields={1}: stored", _accountSelfServices.UseExclude, Text(_accountSelfServices.Fields)));
                return Reply(req);
            });
            Handle(PackageType.GetUserInfoSelfMantSetting, (s, req) =>
            {
                Log(req, string.Format("gave UserExclude={0} fields={1}", _userInfoSelfMant.UserExclude, Text(_userInfoSelfMant.Fields)));
                return Reply(req, _userInfoSelfMant);
            });
            Handle(PackageType.SetUserInfoSelfMantSetting, (s, req) =>
            {
                _userInfoSelfMant = Item<UserInfoSelfMantSetting>(req);
                Log(req, string.Format("UserExclude={0} fields={1}: stored", _userInfoSelfMant.UserExclude, Text(_userInfoSelfMant.Fields)));
                return Reply(req);
            });
            Handle(PackageType.TableVersionIncrease, (s, req) =>
            {
                string table = Str(req);
                int increment = Int(req);
                int version;
                _tableVersions.TryGetValue(table ?? "", out version);
                _tableVersions[table ?? ""] = version + increment;
                Log(req, string.Format("table={0} increment={1}: version {2} -> {3}", table, increment, version, version + increment));
                return Reply(req, version + increment);
            });
        }
    }
}
