/*
 * Exercises security groups, role SIDs, security tokens, resource ACLs with inheritance, task
 * ACLs, record-level ACLs and stored settings over connections from StandIn.Connect. The helpers
 * build entries (Ace), name lists (Names), and an OU with one member holding one role
 * (OUAndRoleOf). The SIDs of that OU and role reach the connection account's token and grant
 * rights through it. Permission checks weigh allow and deny entries against the SIDs in the token,
 * so adding the account to a group, role or ACL changes later answers. The last test starts and
 * stops its own StandInServer so that it can read the server log.
 */
using System;
using System.IO;
using System.Linq;
using BPM.Client.Security;
using BPMServer;
using Xunit;

namespace BPM.Client.Tests
{
    public class SecurityTests
    {
        /// <summary>
        /// Builds an entry for one SID that allows the named permissions. Called with no names it
        /// allows nothing, which the deny entry in the inheritance check relies on.
        /// </summary>
        private static URACE Ace(SIDType sidType, string sid, params string[] allow)
        {
            URACE ace = new URACE { SIDType = sidType, SID = sid };
            ace.AllowPermision.AddRange(allow);
            return ace;
        }

        /// <summary>
        /// Wraps names in a BPMObjectNameCollection. Called with no arguments it gives an empty
        /// collection, used where no members or owners are wanted.
        /// </summary>
        private static BPMObjectNameCollection Names(params string[] names)
        {
            BPMObjectNameCollection coll = new BPMObjectNameCollection();
            coll.AddRange(names);
            return coll;
        }

        /// <summary>
        /// Makes the account a member of a new OU and gives that member a new role. Returns the
        /// OU's SID and the role's SID.
        /// </summary>
        private static string[] OUAndRoleOf(BPMConnection cn, string account)
        {
            // A fresh namespace and OU on each call keep this member and role apart from those of
            // other calls.
            OU org = new OU().CreateOrg(cn, StandIn.Unique("NS"), new OU { Name = StandIn.Unique("Org") });
            Member member = org.AddMember(cn, null, new Member(), new User { Account = account }, null, null, null);
            Role role = org.AddRole(cn, new Role { Name = "Leads" }, Names(member.FullName));
            // The order matters: callers read the OU SID at index 0 and the role SID at index 1.
            return new[] { SecurityManager.GetSIDFromObjectName(cn, SIDType.OU, org.FullName),
                SecurityManager.GetSIDFromObjectName(cn, SIDType.Role, role.FullName) };
        }

        [Fact]
        public void SecurityGroupsAreAddedListedUpdatedRenamedAndDeletedByName()
        {
            BPMConnection cn = StandIn.Connect("alice");
            string name = StandIn.Unique("Clerks");
            SIDPairCollection sids = new SIDPairCollection { new SIDPair(SIDType.Account, "S_AC_bob") };
            GroupManager.AddSecutiryGroup(cn, name, sids);
            // The new group appears exactly once in the full list, and its SID carries the group
            // prefix S_GS_.
            SecurityGroup listed = Assert.Single(GroupManager.GetSecurityGroups(cn), g => g.GroupName == name);
            Assert.StartsWith("S_GS_", listed.SID);
            Assert.Contains(name, GroupManager.GetSecurityGroupNames(cn));
            Assert.Equal("S_AC_bob", Assert.Single(GroupManager.GetSecurityGroupSIDs(cn, name)).SID);
            // Adding a name that already exists is refused.
            Assert.Throws<BPMException>(() => GroupManager.AddSecutiryGroup(cn, name, sids));
            // A handler that fails answers with an error, and the stand-in goes on serving.
            Assert.Throws<BPMException>(() => GroupManager.AddSecutiryGroup(cn, StandIn.Unique("G"), null));

            sids.Add(new SIDPair(SIDType.Role, "S_RO_clerk"));
            // Update replaces the group's SID list with the one sent, keeping its order.
            GroupManager.UpdateSecutiryGroup(cn, name, sids);
            Assert.Equal(new[] { "Account", "Role" }, GroupManager.GetSecurityGroupSIDs(cn, name).Select(p => p.SIDType.ToString()));

            string newName = name + "New";
            // Rename returns the new name and keeps the SID, so the group found under the new name
            // matches the one listed earlier.
            Assert.Equal(newName, GroupManager.RenameSecurityGroup(cn, name, newName));
            SecurityGroup renamed = SecurityGroup.FromName(cn, newName);
            Assert.Equal(newName, renamed.GroupName);
            Assert.Equal(listed.SID, renamed.SID);
            Assert.False(renamed.IsSystemGroup);
            // Looking up the old name does not throw; it returns a group with no SID.
            Assert.Null(SecurityGroup.FromName(cn, name).SID);
            Assert.Equal(2, GroupManager.GetSecurityGroupSIDs(cn, newName).Count);

            GroupManager.DeleteSecurityGroup(cn, newName);
            Assert.DoesNotContain(newName, GroupManager.GetSecurityGroupNames(cn));
            // Asking for a deleted group's SIDs yields an empty list, but deleting the group again
            // is refused.
            Assert.Empty(GroupManager.GetSecurityGroupSIDs(cn, newName));
            Assert.Throws<BPMException>(() => GroupManager.DeleteSecurityGroup(cn, newName));

            string rsid;
            // The system name matches regardless of case ("everyone" against "Everyone"), and the
            // SID it returns is the one the group lookups below report.
            Assert.True(GroupManager.IsSystemGroupName("everyone", out rsid));
            SecurityGroup everyone = SecurityGroup.FromName(cn, "Everyone");
            Assert.True(everyone.IsSystemGroup);
            Assert.Equal(rsid, everyone.SID);
            Assert.Equal(rsid, SecurityManager.GetSIDFromObjectName(cn, SIDType.Group, "Everyone"));
            Assert.Equal("Everyone", SecurityManager.TryGetObjectNameFromSID(cn, SIDType.Group, rsid));
            cn.Close();
        }

        [Fact]
        public void AMembersRoleSIDsAreThoseOfTheRolesThatListIt()
        {
            BPMConnection cn = StandIn.Connect("alice");
            OU org = new OU().CreateOrg(cn, StandIn.Unique("NS"), new OU { Name = StandIn.Unique("Org") });
            Member member = org.AddMember(cn, null, new Member(), new User { Account = StandIn.Unique("m") }, null, null, null);
            Role leads = org.AddRole(cn, new Role { Name = "Leads" }, Names(member.FullName));
            // This role has no members, so it must not show up among the member's role SIDs.
            org.AddRole(cn, new Role { Name = "Others" }, Names());

            // Only Leads lists the member, so one SID comes back, and it maps to and from the
            // role's full name.
            string sid = Assert.Single(SecurityManager.GetMemberRoleSIDs(cn, member.FullName));
            Assert.Equal(sid, SecurityManager.GetSIDFromObjectName(cn, SIDType.Role, leads.FullName));
            Assert.Equal(leads.FullName, SecurityManager.TryGetObjectNameFromSID(cn, SIDType.Role, sid));
            // A member that does not exist has no roles, and the call returns an empty list rather
            // than failing.
            Assert.Empty(SecurityManager.GetMemberRoleSIDs(cn, org.FullName + "/nobody"));
            cn.Close();
        }

        [Fact]
        public void ResourceACLsAreSavedInheritedAndCheckedAgainstTheAccountsToken()
        {
            string account = StandIn.Unique("acc");
            string accountSid = "S_AC_" + account;
            BPMConnection cn = StandIn.Connect(account);
            string group = StandIn.Unique("Readers");
            // The connection account joins this group directly. Through its role, it also joins
            // the second group added below.
            GroupManager.AddSecutiryGroup(cn, group, new SIDPairCollection { new SIDPair(SIDType.Account, accountSid) });
            string[] ouAndRole = OUAndRoleOf(cn, account);
            string roleGroup = StandIn.Unique("Leads");
            GroupManager.AddSecutiryGroup(cn, roleGroup, new SIDPairCollection { new SIDPair(SIDType.Role, ouAndRole[1]) });

            string groupSid = SecurityManager.GetSIDFromObjectName(cn, SIDType.Group, group);
            // This group's only member is the first group. The token below holds no SID for it, so
            // membership is not followed from one group into another.
            GroupManager.AddSecutiryGroup(cn, "Z" + group, new SIDPairCollection { new SIDPair(SIDType.Group, groupSid) });
            Assert.Equal(group, SecurityManager.TryGetObjectNameFromSID(cn, SIDType.Group, groupSid));
            Assert.Equal(accountSid, SecurityManager.GetSIDFromObjectName(cn, SIDType.Account, account));
            Assert.Equal(account, SecurityManager.TryGetObjectNameFromSID(cn, SIDType.Account, accountSid));
            // An unknown SID gives null rather than an error.
            Assert.Null(SecurityManager.TryGetObjectNameFromSID(cn, SIDType.Group, "S_GS_none"));

            SecurityToken token = SecurityToken.GetTokenOf(cn, account);
            string roleGroupSid = SecurityManager.GetSIDFromObjectName(cn, SIDType.Group, roleGroup);
            // The token lists the account, its OU and its role first, in that order. The groups
            // follow in no fixed order, so both sides are sorted before comparing.
            Assert.Equal(new[] { accountSid, ouAndRole[0], ouAndRole[1] }, token.SIDs.Take(3));
            Assert.Equal(new[] { groupSid, roleGroupSid }.OrderBy(x => x), token.SIDs.Skip(3).OrderBy(x => x));
            Assert.Equal(new[] { "Account:" + accountSid, "OU:" + ouAndRole[0], "Role:" + ouAndRole[1] }, token.SIDPairs.Take(3).Select(p => p.SIDType + ":" + p.SID));
            // An account with no memberships gets a token holding only its own account SID.
            Assert.Equal(new[] { "S_AC_nobody" }, SecurityToken.GetTokenOf(cn, "nobody").SIDs);

            // The group may read a process; nobody may write it. Saved by type and name.
            string process = StandIn.Unique("Leave");
            ACL acl = new ACL();
            acl.ACEs.Add(Ace(SIDType.Group, groupSid, "Read"));
            // Only this entry is inheritable, so inheritance below carries the Read entry and
            // drops the Write entry for boss.
            acl.ACEs[0].Inheritable = true;
            acl.ACEs.Add(Ace(SIDType.Account, "S_AC_boss", "Write"));
            SecurityManager.SaveACL(cn, SecurityResType.Process, process, acl);
            // ResourceRSID gives the RSID under which SaveACL stored the ACL by type and name.
            string rsid = StandInServer.ResourceRSID(SecurityResType.Process, process);
            ACL loaded = SecurityManager.GetACL(cn, rsid);
            Assert.Equal(rsid, loaded.RSID);
            Assert.Equal(group, loaded.ACEs[0].GetSIDDisplayName(cn));
            // The connection account is in the group, so Read passes; Write is granted only to
            // boss.
            Assert.True(SecurityManager.CheckPermision(cn, rsid, BPMPermision.Read));
            Assert.False(SecurityManager.CheckPermision(cn, rsid, BPMPermision.Write));
            // An RSID with no saved ACL yields an empty entry list, not an error.
            Assert.Empty(SecurityManager.GetACL(cn, StandIn.Unique("S_none")).ACEs);
            string roleRsid = StandIn.Unique("S_role");
            ACL roleAcl = new ACL();
            roleAcl.ACEs.Add(Ace(SIDType.Role, ouAndRole[1], "Write"));
            // With a null name the ACL is stored under the RSID given. Write then passes through
            // the role SID in the token.
            SecurityManager.SaveACL(cn, SecurityResType.Process, null, roleRsid, roleAcl);
            Assert.True(SecurityManager.CheckPermision(cn, roleRsid, BPMPermision.Write));

            // An OU's ACL, saved by RSID; a resource role shows its second parameter.
            OU ou = new OU { RSID = StandIn.Unique("S_OU_"), NameSpace = "BPMOU" };
            ACL ouAcl = new ACL();
            ouAcl.ACEs.Add(new URACE { SIDType = SIDType.ResourceRole, ACERoleParam1 = "Owner", ACERoleParam2 = "Record owners" });
            SecurityManager.SaveACL(cn, SecurityResType.Process, null, ou.RSID, ouAcl);
            // GetACL given the OU reads the ACL saved under the OU's RSID.
            Assert.Equal("Record owners", Assert.Single(SecurityManager.GetACL(cn, ou).ACEs).GetSIDDisplayName(cn));

            // Inheritance: generated without saving, then saved; a local deny cancels the inherited allow.
            string child = StandIn.Unique("S_child");
            // A single entry comes back because only the inheritable Read entry is carried over,
            // and it is marked Inherited.
            URACE generated = Assert.Single(SecurityManager.GenInheriACL(cn, rsid).ACEs);
            Assert.True(generated.Inherited);
            Assert.Empty(SecurityManager.GetACL(cn, child).ACEs);
            SecurityManager.InheriACL(cn, rsid, child);
            ACL childAcl = SecurityManager.GetACL(cn, child);
            URACE inherited = Assert.Single(childAcl.ACEs);
            Assert.True(inherited.Inherited);
            Assert.Equal(groupSid, inherited.SID);
            Assert.True(SecurityManager.CheckPermision(cn, child, BPMPermision.Read));
            // An entry for the same group that allows nothing and denies Read.
            URACE deny = Ace(SIDType.Group, groupSid);
            deny.DenyPermision.Add("Read");
            childAcl.ACEs.Add(deny);
            SecurityManager.SaveACL(cn, SecurityResType.Process, null, child, childAcl);
            Assert.False(SecurityManager.CheckPermision(cn, child, BPMPermision.Read));

            // A task's ACL is checked for the named account, not the connection's.
            int task = new Random().Next(1000000, int.MaxValue);
            // The task is named by a random id between 1000000 and int.MaxValue - 1, and TaskRSID
            // turns that id into the RSID the check reads.
            ACL taskAcl = new ACL();
            taskAcl.ACEs.Add(Ace(SIDType.Account, "S_AC_bob", "Read"));
            taskAcl.ACEs.Add(Ace(SIDType.Role, ouAndRole[1], "Write"));
            SecurityManager.SaveACL(cn, SecurityResType.Process, null, StandInServer.TaskRSID(task), taskAcl);
            Assert.True(SecurityManager.CheckTaskAccessPermision(cn, task, BPMPermision.Read, "bob"));
            Assert.False(SecurityManager.CheckTaskAccessPermision(cn, task, BPMPermision.Write, "bob"));
            // The account holds the role, so it gets Write but not Read. The group's Read on the
            // process ACL plays no part in the task's ACL.
            Assert.False(SecurityManager.CheckTaskAccessPermision(cn, task, BPMPermision.Read, account));
            Assert.True(SecurityManager.CheckTaskAccessPermision(cn, task, BPMPermision.Write, account));
            taskAcl.ACEs.Add(Ace(SIDType.Account, accountSid, "Read"));
            SecurityManager.SaveACL(cn, SecurityResType.Process, null, StandInServer.TaskRSID(task), taskAcl);
            // Account names match regardless of case: the upper-cased name still gets the Read
            // entry just added.
            Assert.True(SecurityManager.CheckTaskAccessPermision(cn, task, BPMPermision.Read, account.ToUpperInvariant()));
            cn.Close();
        }

        [Fact]
        public void RecordACLsAreGeneratedPublishedSavedAndCheckedPerPermission()
        {
            string account = StandIn.Unique("rec");
            string accountSid = "S_AC_" + account;
            BPMConnection cn = StandIn.Connect(account);
            string table = StandIn.Unique("Orders");
            string rsid = StandIn.Unique("S_orders");
            string roleSid = OUAndRoleOf(cn, account)[1];
            ACL acl = new ACL();
            acl.ACEs.Add(Ace(SIDType.Account, "S_AC_boss", "Read", "Edit"));
            // The resource ACL that the record ACLs below are generated from.
            SecurityManager.SaveACL(cn, SecurityResType.Process, null, rsid, acl);

            // Generated from the resource ACL: its entries, and the owners get what it allows.
            RecordSecurityManager.GenACL(cn, rsid, table, "1", Names(account));
            // The generated entries are the resource's, followed by the same permissions for each
            // owner, one entry per SID and permission. Account SIDs display as the bare account
            // name, so S_AC_boss shows as "boss".
            RDACL one = RecordSecurityManager.LoadACL(cn, table, "1");
            Assert.Equal(table, one.TableName);
            Assert.Equal(new[] { "boss:Read", "boss:Edit", account + ":Read", account + ":Edit" },
                one.ACEs.Select(a => a.GetSIDDisplayName(cn) + ":" + a.Permision));
            // The connection account is the owner, so Edit passes.
            Assert.True(RecordSecurityManager.CheckPermision(cn, table, "1", "Edit"));

            RecordSecurityManager.GenACL(cn, rsid, table, "2", Names(), "HR");
            // A data source keeps the ACL apart: record 2 under HR holds only the two entries for
            // boss, since no owners were given, while record 2 with no data source holds none.
            Assert.Equal(2, RecordSecurityManager.LoadACL(cn, table, "2", "HR").ACEs.Count);
            Assert.Empty(RecordSecurityManager.LoadACL(cn, table, "2").ACEs);
            // The connection account is not boss, so both checks fail. The answer has one bool per
            // permission asked.
            Assert.Equal(new[] { false, false }, RecordSecurityManager.CheckPermision(cn, table, "2", Names("Read", "Edit"), "HR"));

            // Published to SIDs for some permissions; the answers follow the order asked.
            RecordSecurityManager.Public(cn, table, "2", new SIDPairCollection { new SIDPair(SIDType.Account, accountSid) },
                Names("Edit"), true, "for review", "HR");
            // Only Edit was published to the account, so the true value moves with Edit's position
            // in the list; Read stays false.
            Assert.Equal(new[] { true, false }, RecordSecurityManager.CheckPermision(cn, table, "2", Names("Edit", "Read"), "HR"));
            Assert.Equal(new[] { false, true }, RecordSecurityManager.CheckPermision(cn, table, "2", Names("Read", "Edit"), "HR"));
            RDACL two = RecordSecurityManager.LoadACL(cn, table, "2", "HR");
            RDACE published = two.ACEs.Last();
            // The published entry records both flags, the comments, and the account that published
            // it. It is appended after the generated entries with a larger ID.
            Assert.True(published.PublicByUser && published.LeadershipToken);
            Assert.Equal("for review", published.Comments);
            Assert.Equal(account, published.CreateBy);
            Assert.True(published.ID > two.ACEs.First().ID);

            // Saved as sent: without the published entry, Edit is no longer granted.
            two.ACEs.Remove(published);
            RecordSecurityManager.SaveACL(cn, table, "2", two, "HR");
            Assert.False(RecordSecurityManager.CheckPermision(cn, table, "2", "Edit", "HR"));

            // Published to the owners, with and without a data source.
            RecordSecurityManager.Public(cn, rsid, table, "3", Names(account));
            // Without a data source, the owners of record 3 get Read and Edit from the resource
            // ACL. The HR ACL is separate and denies Edit until the same call is made with HR.
            Assert.Equal(new[] { true, true }, RecordSecurityManager.CheckPermision(cn, table, "3", Names("Read", "Edit")));
            Assert.False(RecordSecurityManager.CheckPermision(cn, table, "3", "Edit", "HR"));
            RecordSecurityManager.Public(cn, rsid, table, "3", Names(account), "HR");
            Assert.True(RecordSecurityManager.CheckPermision(cn, table, "3", "Edit", "HR"));

            // Built by hand for record 4: the account may read, a script SID may read, and the
            // role may delete.
            RDACL four = new RDACL(table, "4");
            four.ACEs.Add(new RDACE { SIDType = SIDType.Account, SID = accountSid, Permision = "Read" });
            four.ACEs.Add(new RDACE { SIDType = SIDType.Script, SID = "S_SC_night", Permision = "Read" });
            four.ACEs.Add(new RDACE { SIDType = SIDType.Role, SID = roleSid, Permision = "Delete" });
            RecordSecurityManager.SaveACL(cn, table, "4", four);
            RecordSecurityManager.SaveACL(cn, table, "5", new RDACL());
            // Record 5 was saved from a new RDACL without a table or key set, yet loading fills
            // both with the ones asked for.
            RDACL five = RecordSecurityManager.LoadACL(cn, table, "5");
            Assert.Equal(new[] { table, "5" }, new[] { five.TableName, five.Key });
            RDACL loaded = RecordSecurityManager.LoadACL(cn, table, "4");
            // An account SID shows the account name, the script SID shows itself, and the role SID
            // shows the role's full name.
            Assert.Equal(new[] { account, "S_SC_night", SecurityManager.TryGetObjectNameFromSID(cn, SIDType.Role, roleSid) },
                loaded.ACEs.Select(a => a.GetSIDDisplayName(cn)));
            Assert.True(RecordSecurityManager.CheckPermision(cn, table, "4", "Read"));
            // Delete is granted through the role the account holds, while Edit appears in no
            // entry.
            Assert.True(RecordSecurityManager.CheckPermision(cn, table, "4", "Delete"));
            Assert.False(RecordSecurityManager.CheckPermision(cn, table, "4", "Edit"));
            cn.Close();
        }

        [Fact]
        public void SettingsAreStoredAsSentAndTableVersionsGrow()
        {
            StringWriter log = new StringWriter();
            // A server of its own that writes its log to the StringWriter, so the log lines can be
            // checked at the end.
            StandInServer server = new StandInServer(log);
            BPMConnection cn = new BPMConnection();
            // The value returned by Start(0) is used as the port to connect to.
            cn.Open("127.0.0.1", server.Start(0), "alice");

            AccountSelfServicesSetting account = new AccountSelfServicesSetting();
            account.Load(cn);
            // Loaded before anything is saved, the setting does not allow DisplayName to be
            // written.
            Assert.False(account.CanWrite(UserProperty.DisplayName));
            // With UseExclude set, Fields lists the properties that may not be written.
            // DisplayName is listed and refused, while Account is not listed and is allowed.
            account.UseExclude = true;
            account.Fields.Add("DisplayName");
            account.Save(cn);
            AccountSelfServicesSetting accountLoaded = new AccountSelfServicesSetting();
            accountLoaded.Load(cn);
            Assert.True(accountLoaded.UseExclude);
            Assert.Equal(new[] { "DisplayName" }, accountLoaded.Fields);
            Assert.False(accountLoaded.CanWrite(UserProperty.DisplayName));
            Assert.True(accountLoaded.CanWrite(UserProperty.Account));

            UserInfoSelfMantSetting userInfo = new UserInfoSelfMantSetting();
            userInfo.Load(cn);
            Assert.False(userInfo.UserExclude);
            Assert.Empty(userInfo.Fields);
            // UserExclude is false, so Fields lists the properties that may be written, which here
            // is only Account.
            userInfo.Fields.Add("Account");
            userInfo.Save(cn);
            UserInfoSelfMantSetting userInfoLoaded = new UserInfoSelfMantSetting();
            userInfoLoaded.Load(cn);
            Assert.Equal(new[] { "Account" }, userInfoLoaded.Fields);
            Assert.True(userInfoLoaded.CanWrite(UserProperty.Account));
            Assert.False(userInfoLoaded.CanWrite(UserProperty.DisplayName));

            // Increments add up: 0 + 2 = 2, then 2 + 3 = 5, which the two log lines checked after
            // Close and Stop show.
            TableVersionManager.IncreaseTableVersion(cn, "Orders", 2);
            TableVersionManager.IncreaseTableVersion(cn, "Orders", 3);
            cn.Close();
            server.Stop();
            Assert.Contains("TableVersionIncrease: table=Orders increment=2: version 0 -> 2", log.ToString());
            Assert.Contains("TableVersionIncrease: table=Orders increment=3: version 2 -> 5", log.ToString());
        }
    }
}
