/*
 * Exercises the organisation API over a live connection and checks each result by reading it back.
 * OUs, members, roles, users and participants are created, opened, listed, reordered, moved,
 * copied, updated and deleted. Each test builds its own top-level OU through NewOrg and closes the
 * connection at the end. Full names are the key throughout: a child's full name is its parent's
 * full name, a slash and its own name. Opening a full name that does not exist gives an object
 * with empty fields rather than an exception.
 */
using System.Data;
using System.Linq;
using BPM.Client;
using Xunit;

namespace BPM.Client.Tests
{
    public class OrgTests
    {
        /// <summary>
        /// Creates a top-level OU. With no namespace given, one from StandIn.Unique is used, and
        /// the code may stay null.
        /// </summary>
        private static OU NewOrg(BPMConnection cn, string nameSpace = null, string code = null)
        {
            return new OU().CreateOrg(cn, nameSpace ?? StandIn.Unique("NS"), new OU { Name = StandIn.Unique("Org"), Code = code });
        }

        private static BPMObjectNameCollection Names(params string[] names)
        {
            BPMObjectNameCollection coll = new BPMObjectNameCollection();
            coll.AddRange(names);
            return coll;
        }

        [Fact]
        public void OUsAreCreatedOpenedChangedMovedCopiedAndDeleted()
        {
            BPMConnection cn = StandIn.Connect("admin");
            string ns = StandIn.Unique("NS");
            OU root = NewOrg(cn, ns, StandIn.Unique("C"));
            // A top-level OU's full name is just its name.
            Assert.Equal(root.Name, root.FullName);
            Assert.Equal(ns, root.NameSpace);
            Assert.StartsWith("S_OU_", root.RSID);

            OU sales = OU.AddChildOU(cn, root.FullName, new OU { Name = "Sales" });
            Assert.Equal(root.FullName + "/Sales", sales.FullName);
            Assert.Equal(ns, sales.NameSpace);
            // With one child under root, the next order index is 2.
            Assert.Equal(2, OU.GetNewOrderIndex(cn, root.FullName));
            OU hr = OU.AddChildOU(cn, root.FullName, new OU { Name = "HR" });
            Assert.Equal(new[] { "Sales", "HR" }, OU.GetChildren(cn, root.FullName).Select(o => o.Name));
            Assert.Empty(hr.GetChildren(cn));
            Assert.Equal(sales.RSID, OU.FromFullName(cn, sales.FullName).RSID);
            OU missing = new OU();
            // Opening a missing path throws nothing: FullName keeps the requested path and Name is
            // empty. The same check confirms renames and deletes below.
            missing.Open(cn, root.FullName + "/Nope");
            Assert.Equal(root.FullName + "/Nope", missing.FullName);
            Assert.Equal("", missing.Name);

            string code = StandIn.Unique("C");
            Assert.Equal(code, OU.UpdateOU(cn, sales.FullName, new OU { Name = "Sales", Code = code }).Code);
            Assert.Equal(sales.FullName, OU.TryGetOUFromCode(cn, code).FullName);
            Assert.Null(OU.TryGetOUFromCode(cn, StandIn.Unique("C")));
            // HR is already a sibling's name, so the update is refused and the new code is not
            // stored.
            Assert.Throws<BPMException>(() => OU.UpdateOU(cn, sales.FullName, new OU { Name = "HR", Code = "X" + code }));
            Assert.Null(OU.TryGetOUFromCode(cn, "X" + code));
            OU market = OU.Rename(cn, sales.FullName, "Market");
            Assert.Equal(root.FullName + "/Market", market.FullName);
            Assert.Equal("", OU.FromFullName(cn, sales.FullName).Name);

            OU east = OU.AddChildOU(cn, market.FullName, new OU { Name = "East" });
            Assert.Equal(market.FullName, OU.GetParentOU(cn, east.FullName).FullName);
            // The level string counts from the top. East is three levels deep, so "1" gives the
            // top OU and "3", East's own depth, gives null.
            Assert.Equal(root.FullName, OU.GetParentOU(cn, east.FullName, "1").FullName);
            Assert.Null(OU.GetParentOU(cn, east.FullName, "3"));
            Assert.Equal(root.FullName, market.GetParentOU(cn).FullName);
            Assert.Null(root.GetParentOU(cn));
            Assert.Equal(root.Name + "/Market/East", east.GetFriendlyFullName(cn));

            // The columns are the OU fields that the namespace's OUs hold.
            DataColumnCollection cols = OU.GetExtColumns(cn, ns);
            Assert.Equal("127.0.0.1" + ns, cols[0].Table.TableName);
            Assert.Contains("Code", cols.Cast<DataColumn>().Select(c => c.ColumnName));

            OU.MoveOU(cn, east.FullName, hr.FullName);
            Assert.Equal("East", OU.FromFullName(cn, hr.FullName + "/East").Name);
            Assert.Empty(market.GetChildren(cn));
            // Moving root under its own child hr is refused.
            Assert.Throws<BPMException>(() => OU.MoveOU(cn, root.FullName, hr.FullName));
            OU.CopyOU(cn, hr.FullName + "/East", market.FullName);
            OU copy = OU.FromFullName(cn, market.FullName + "/East");
            Assert.Equal("East", copy.Name);
            // The copy is a new OU with its own RSID.
            Assert.NotEqual(east.RSID, copy.RSID);

            // Deleting market also removes the copied East beneath it.
            OU.Delete(cn, market.FullName);
            Assert.Equal("", OU.FromFullName(cn, copy.FullName).Name);
            hr.Delete(cn);
            Assert.Empty(root.GetChildren(cn));
            cn.Close();
        }

        [Fact]
        public void AnOUsMembersAndRolesAreAddedOrderedMovedCopiedAndDeleted()
        {
            BPMConnection cn = StandIn.Connect("admin");
            OU dept = NewOrg(cn);
            OU other = OU.AddChildOU(cn, dept.FullName, new OU { Name = "Other" });
            string a = StandIn.Unique("a"), b = StandIn.Unique("b"), c = StandIn.Unique("c");

            Member ma = new Member { UserAccount = a, UserDisplayName = "Ann" };
            // This overload returns the Member passed in, with FullName set to the OU path plus
            // the account.
            Assert.Same(ma, OU.AddMember(cn, dept.FullName, null, ma, new User(), null, null, null));
            Assert.Equal(dept.FullName + "/" + a, ma.FullName);
            // Here the account and display name come from the User, and the Member passed in is
            // empty.
            Member mb = dept.AddMember(cn, null, new Member(), new User { Account = b, DisplayName = "Bob" }, null, null, null);
            Assert.Equal("Bob", mb.UserDisplayName);
            Member mc = OU.AddMember(cn, dept.FullName, c);
            Assert.Equal(dept.FullName + "/" + c, mc.FullName);
            Assert.Equal(new[] { a, b, c }, OU.GetMembers(cn, dept.FullName).Select(m => m.UserAccount));

            Role leads = dept.AddRole(cn, new Role { Name = "Leads" }, Names(ma.FullName));
            Assert.Equal(dept.FullName + "/Leads", leads.FullName);
            OU.AddRole(cn, dept.FullName, new Role { Name = "Clerks" }, null);
            Assert.Equal(new[] { "Leads", "Clerks" }, OU.GetRoles(cn, dept.FullName).Select(r => r.Name));

            // Two move-up calls take c from last place to first; only the second reports true.
            Assert.False(OU.MoveUpMembers(cn, dept.FullName, Names(c)));
            Assert.True(dept.MoveUpMembers(cn, Names(c)));
            Assert.Equal(new[] { c, a, b }, OU.GetMembers(cn, dept.FullName).Select(m => m.UserAccount));
            // Moving c and a down from c, a, b puts b first.
            Assert.True(OU.MoveDownMembers(cn, dept.FullName, Names(c, a)));
            Assert.Equal(new[] { b, c, a }, OU.GetMembers(cn, dept.FullName).Select(m => m.UserAccount));
            // A role name is accepted as well and reports true; a name that matches nothing
            // reports false.
            Assert.True(dept.MoveDownMembers(cn, Names("Clerks")));
            Assert.False(dept.MoveDownMembers(cn, Names("nobody")));

            OU.MoveRoleAndMembers(cn, dept.FullName, other.FullName, Names("Clerks"), Names(b));
            Assert.Equal(new[] { c, a }, OU.GetMembers(cn, dept.FullName).Select(m => m.UserAccount));
            Assert.Equal(other.FullName + "/" + b, Assert.Single(OU.GetMembers(cn, other.FullName)).FullName);
            Assert.Equal(other.FullName + "/Clerks", Assert.Single(OU.GetRoles(cn, other.FullName)).FullName);
            OU.CopyRoleAndMembers(cn, dept.FullName, other.FullName, Names("Leads"), Names(a));
            Assert.Equal(new[] { b, a }, OU.GetMembers(cn, other.FullName).Select(m => m.UserAccount));
            // Copying leaves dept with both its members. The copied Leads role in other still
            // lists the member's dept full name.
            Assert.Equal(2, OU.GetMembers(cn, dept.FullName).Count);
            Assert.Equal(ma.FullName, Assert.Single(Role.GetMembers(cn, other.FullName + "/Leads")).FullName);

            OU.DeleteRoleAndMembers(cn, other.FullName, Names("Clerks"), Names(b));
            Assert.Equal("Leads", Assert.Single(OU.GetRoles(cn, other.FullName)).Name);
            dept.DeleteRoleAndMembers(cn, Names("Leads"), Names(a));
            Assert.Equal(c, Assert.Single(OU.GetMembers(cn, dept.FullName)).UserAccount);
            Assert.Empty(OU.GetRoles(cn, dept.FullName));
            cn.Close();
        }

        [Fact]
        public void AMemberIsFoundWithItsUserListsSupervisorsAndParent()
        {
            BPMConnection cn = StandIn.Connect("admin");
            OU dept = NewOrg(cn);
            OU team = OU.AddChildOU(cn, dept.FullName, new OU { Name = "Team" });
            Member boss = OU.AddMember(cn, dept.FullName, StandIn.Unique("boss"));
            string wa = StandIn.Unique("w");
            SupervisorCollection sups = new SupervisorCollection { new Supervisor { MemberFullName = boss.FullName } };
            // The OU list names one OU that does not exist; GetFGOUs returns only dept.
            Member w = OU.AddMember(cn, team.FullName, null, new Member { UserAccount = wa }, new User { DisplayName = "Worker" },
                Names(dept.FullName, "NoSuchOU"), Names("Sales"), sups);

            Member opened = Member.FromFullName(cn, w.FullName);
            Assert.Equal(wa, opened.UserAccount);
            Assert.Equal("Worker", opened.UserDisplayName);
            Member none = new Member();
            none.Open(cn, team.FullName + "/nobody");
            Assert.Equal("", none.UserAccount);
            Assert.Equal(w.FullName, Member.TryGetMember(cn, w.FullName).FullName);
            Assert.Null(Member.TryGetMember(cn, team.FullName + "/nobody"));
            // An id that no member has gives null rather than an exception.
            Assert.Null(Member.TryGetMember(cn, -1));
            // Position ids are given from 1 in the order members are added.
            Member byPos = Enumerable.Range(1, 10000).Select(id => Member.TryGetMember(cn, id))
                .First(m => m != null && m.FullName == w.FullName);
            Assert.Equal(wa, byPos.UserAccount);

            Assert.Equal("Worker", w.GetUser(cn).DisplayName);
            Assert.Equal(dept.FullName, Assert.Single(w.GetFGOUs(cn)).FullName);
            Assert.Equal(new[] { "Sales" }, Member.GetFGYWs(cn, w.FullName));
            Assert.Equal(boss.FullName, Assert.Single(w.GetSupervisors(cn)).MemberFullName);
            Assert.Equal(w.FullName, Assert.Single(boss.GetDirectXSs(cn)).MemberFullName);
            // Clearing w's supervisors also removes w from boss's GetDirectXSs.
            Member.SetSupervisors(cn, w.FullName, new SupervisorCollection());
            Assert.Empty(Member.GetSupervisors(cn, w.FullName));
            Assert.Empty(Member.GetDirectXSs(cn, boss.FullName));

            // Moved to dept with a new display name; lists sent as null stay as they were.
            Member upd = new Member { UserAccount = wa, UserDisplayName = "W2" };
            Assert.Same(upd, Member.UpdateMember(cn, dept.FullName, w.FullName, upd, null, null, null, null));
            Assert.Equal(dept.FullName + "/" + wa, upd.FullName);
            Assert.Equal("W2", Member.FromFullName(cn, upd.FullName).UserDisplayName);
            // After the move, the old full name no longer resolves.
            Assert.Null(Member.TryGetMember(cn, w.FullName));
            Assert.Equal(new[] { "Sales" }, upd.GetFGYWs(cn));

            Assert.Equal(dept.FullName, upd.GetParentOU(cn).FullName);
            Assert.Equal(dept.FullName, Member.GetParentOU(cn, upd.FullName, "1").FullName);
            // Level "2" is the member's own depth, so null comes back. A member opened from a
            // missing path has no parent either.
            Assert.Null(upd.GetParentOU(cn, "2"));
            Assert.Null(none.GetParentOU(cn));
            Assert.Equal(dept.Name + "/" + wa, upd.GetFriendlyFullName(cn));
            string wb = StandIn.Unique("w");
            // Passing another account changes the member's user; GetUser then returns the new
            // account.
            Member renamed = Member.UpdateMember(cn, dept.FullName, upd.FullName, new Member { UserAccount = wb }, null, null, null, null);
            Assert.Equal(wb, renamed.GetUser(cn).Account);
            cn.Close();
        }

        [Fact]
        public void ARoleIsOpenedListedAndUpdated()
        {
            BPMConnection cn = StandIn.Connect("admin");
            OU dept = NewOrg(cn);
            Member m = OU.AddMember(cn, dept.FullName, StandIn.Unique("u"));
            // The second name is not a member, so GetMembers below lists only the real one.
            Role role = OU.AddRole(cn, dept.FullName, new Role { Name = "Approvers" }, Names(m.FullName, dept.FullName + "/ghost"));

            Role opened = Role.FromFullName(cn, role.FullName);
            Assert.Equal("Approvers", opened.Name);
            Role none = new Role();
            none.Open(cn, dept.FullName + "/NoRole");
            Assert.Equal("", none.Name);
            Assert.Equal(dept.FullName + "/NoRole", none.FullName);
            Assert.Equal(m.FullName, Assert.Single(Role.GetMembers(cn, role.FullName)).FullName);
            Assert.Empty(Role.GetMembers(cn, none.FullName));
            Assert.Equal(dept.FullName, opened.GetParentOU(cn).FullName);
            Assert.Null(none.GetParentOU(cn));

            Role changed = new Role { Name = "Checkers" };
            // Renames the role, and the empty collection leaves it with no members. The old full
            // name then opens with an empty name.
            Assert.Same(changed, Role.UpdateRole(cn, role.FullName, changed, new BPMObjectNameCollection()));
            Assert.Equal(dept.FullName + "/Checkers", changed.FullName);
            Assert.Empty(Role.GetMembers(cn, changed.FullName));
            Assert.Equal("", Role.FromFullName(cn, role.FullName).Name);
            cn.Close();
        }

        [Fact]
        public void UsersAndParticipantsShowTheStoredUsersNames()
        {
            BPMConnection cn = StandIn.Connect("admin");
            string acc = StandIn.Unique("u"), ghost = StandIn.Unique("ghost");
            OU.AddMember(cn, NewOrg(cn).FullName, null, new Member { UserAccount = acc }, new User { DisplayName = "Zhang San" }, null, null, null);

            User user = new User();
            user.Open(cn, acc);
            // FriendlyName is the stored display name.
            Assert.Equal("Zhang San", user.FriendlyName);
            User nobody = new User();
            nobody.Open(cn, ghost);
            Assert.Equal("", nobody.Account);
            Assert.Equal(acc, User.TryGetUser(cn, acc).Account);
            Assert.Null(User.TryGetUser(cn, ghost));

            Participant named = new Participant { SParam1 = acc, DisplayString = "var1" };
            Participant unnamed = new Participant { SParam1 = ghost, DisplayString = "var2" };
            Participant code = new Participant { SParam1 = "<%= Initiator %>", DisplayString = "code" };
            // A known account shows the user's display name. An unknown account or a code
            // expression falls back to the participant's own DisplayString.
            Assert.Equal("Zhang San", named.GetDisplayString(cn));
            Assert.Equal("var2", unnamed.GetDisplayString(cn));
            // Joins each participant's display string with ";" in collection order.
            Assert.Equal("Zhang San;var2;code", new ParticipantCollection { named, unnamed, code }.ToString(cn));

            AssistantRule rule = new AssistantRule();
            rule.ProcessDefine.ProcessName = "Leave";
            // With no delegators, the second bold part holds fixed text. After a delegator is
            // added, that delegator's display name takes its place.
            Assert.Equal("流程<b>Leave</b>的任务通知<b>委托人</b>", rule.ToStringHTML(cn));
            rule.Delegators.Add(named);
            Assert.Equal("流程<b>Leave</b>的任务通知<b>Zhang San</b>", rule.ToStringHTML(cn));
            cn.Close();
        }
    }
}
