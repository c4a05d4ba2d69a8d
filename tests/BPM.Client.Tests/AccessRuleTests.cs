/*
 * Checks the access-control types. URACL.HasPermision weighs allow and deny entries against the
 * SIDs in a SecurityToken, and entries are matched by role and printed. The tests also cover which
 * group names count as system groups and which user fields the two self-service settings let a
 * user write. Helpers build entries and tokens, so each case sets only the fields it needs.
 */
using BPM.Client;
using BPM.Client.Security;
using Xunit;

namespace BPM.Client.Tests
{
    public class AccessRuleTests
    {
        /// <summary>
        /// The RSID that IsSystemGroupName gives for "administrators". A token holding it passes
        /// HasPermision for any permission name, even against an ACL with no entries.
        /// </summary>
        private const string Administrators = "S_GS_B639EB43-67D7-42fb-BD2E-B754BB11915B";

        /// <summary>
        /// A null allow or deny leaves that list empty, so one helper builds allow-only, deny-only
        /// and mixed entries.
        /// </summary>
        private static URACE Ace(SIDType sidType, string sid, bool inherited, string allow, string deny)
        {
            URACE ace = new URACE { SIDType = sidType, SID = sid, Inherited = inherited };
            if (allow != null) ace.AllowPermision.Add(allow);
            if (deny != null) ace.DenyPermision.Add(deny);
            return ace;
        }

        private static SecurityToken Token(params string[] sids)
        {
            SecurityToken token = new SecurityToken();
            token.SIDs.AddRange(sids);
            return token;
        }

        [Fact]
        public void HasPermisionWeighsLocalAndInheritedEntriesAgainstTheToken()
        {
            URACL acl = new URACL { RSID = "R1" };
            acl.ACEs.Add(Ace(SIDType.Group, "S_Sales", true, "Read", null));
            // This entry differs from the one above only in letter case and Inherited. Role
            // matching must ignore case for this local deny to override the inherited allow.
            acl.ACEs.Add(Ace(SIDType.Group, "s_sales", false, null, "Read"));
            acl.ACEs.Add(Ace(SIDType.Group, "S_Staff", false, "Write", null));
            // This entry both allows and denies Write. The token holding only S_Temp is refused
            // below, so the deny wins.
            acl.ACEs.Add(Ace(SIDType.Group, "S_Temp", false, "Write", "Write"));
            acl.ACEs.Add(Ace(SIDType.Account, "S_Ann", true, "Erase", null));
            // EquRole is false for any two Account entries, so this local deny does not cancel the
            // inherited allow of Erase.
            acl.ACEs.Add(Ace(SIDType.Account, "S_Ann", false, null, "Erase"));

            SecurityToken token = Token("S_Sales", "S_Staff", "S_Temp", "S_Ann");
            Assert.True(token.ContainsSID("S_Staff"));
            Assert.False(token.ContainsSID("S_Boss"));
            Assert.True(acl.HasPermision(token, "Write"));       // local allow
            Assert.False(acl.HasPermision(token, "Read"));       // inherited allow, local deny of the same role
            Assert.True(acl.HasPermision(token, "Erase"));       // accounts are no role EquRole compares
            Assert.False(acl.HasPermision(Token("S_Temp"), "Write")); // local deny
            Assert.False(acl.HasPermision(Token("S_Boss"), "Write")); // SID not in the token
            Assert.False(acl.HasPermision(null, "Write"));
            Assert.True(acl.HasPermision(Token(Administrators), "Anything"));
            Assert.True(new URACL().HasPermision(Token(Administrators), "Read"));
        }

        [Fact]
        public void EntriesAreFoundByRoleAndPrintTheirFields()
        {
            URACL acl = new URACL();
            URACE inherited = Ace(SIDType.Group, "S_Sales", true, "Read", null);
            URACE local = Ace(SIDType.Group, "S_Sales", false, null, "Read");
            acl.ACEs.Add(inherited);
            acl.ACEs.Add(local);
            // The type and SID match the Sales entries but differ in case, and ACERoleParam2
            // differs. Group matching therefore ignores both, and each Find method chooses by
            // Inherited.
            URACE role = new URACE { SIDType = SIDType.Group, SID = "s_SALES", ACERoleParam2 = "other" };
            Assert.Same(inherited, acl.FindInherACE(role));
            Assert.Same(local, acl.FindLocalACE(role));
            Assert.Null(acl.FindLocalACE(new URACE { SIDType = SIDType.Group, SID = "S_Other" }));

            // A ResourceRole compares ACERoleParam1 without regard to case and ignores
            // ACERoleParam2.
            Assert.True(new URACE { SIDType = SIDType.ResourceRole, ACERoleParam1 = "Editor", ACERoleParam2 = "a" }
                .EquRole(new URACE { SIDType = SIDType.ResourceRole, ACERoleParam1 = "editor", ACERoleParam2 = "b" }));
            Assert.False(new URACE { SIDType = SIDType.Group, SID = "S" }.EquRole(new URACE { SIDType = SIDType.Company, SID = "S" }));
            Assert.False(new URACE { SIDType = SIDType.Account, SID = "S" }.EquRole(new URACE { SIDType = SIDType.Account, SID = "S" }));

            URACE ace = new URACE { SIDType = SIDType.Group, SID = "p1", ACERoleParam2 = "p2", ACERoleParam3 = "p3", Inherited = true };
            ace.AllowPermision.Add("Read");
            ace.DenyPermision.Add("Write");
            ace.LeadershipTokenPermision.Add("Lead");
            // The layout is SIDType, SID, ACERoleParam2 and ACERoleParam3 joined by slashes, then
            // the allow, deny and leadership lists after A:, D: and L:, then inheri or local.
            Assert.Equal("Group/p1/p2/p3 A:Read D:Write L:Lead inheri", ace.ToString());
            ace.Inherited = false;
            Assert.EndsWith(" local", ace.ToString());
        }

        [Fact]
        public void SystemGroupNamesAreKnownWithTheirRSIDs()
        {
            string rsid;
            // The lookup ignores case and returns the RSID through the out parameter. An unknown
            // name gives false and a null RSID.
            Assert.True(GroupManager.IsSystemGroupName("administrators", out rsid));
            Assert.Equal(Administrators, rsid);
            Assert.True(GroupManager.IsSystemGroupName("Everyone", out rsid));
            Assert.Equal("S_GS_90674E5E-AC3C-4032-9EDF-7477F2247542", rsid);
            Assert.True(GroupManager.IsSystemGroupName("EnterpriseManagerUsers", out rsid));
            Assert.Equal("S_GS_D7DF3159-4621-4781-B558-9DDC65DA4253", rsid);
            Assert.True(GroupManager.IsSystemGroupName("OrganizationManagerUsers", out rsid));
            Assert.Equal("S_GS_D3DF3828-25DC-464b-8CE6-55E0086DFAD3", rsid);
            Assert.False(GroupManager.IsSystemGroupName("Buyers", out rsid));
            Assert.Null(rsid);
            Assert.True(new SecurityGroup { GroupName = "Everyone" }.IsSystemGroup);
        }

        [Fact]
        public void SelfServiceSettingsAllowListedFieldsInIncludeModeAndUnlistedOnesInExcludeMode()
        {
            // With only DisplayName listed, DisplayName is writable exactly in include mode and
            // Account exactly in exclude mode. The two classes name the flag differently:
            // UseExclude and UserExclude.
            foreach (bool exclude in new[] { false, true })
            {
                AccountSelfServicesSetting account = new AccountSelfServicesSetting { UseExclude = exclude };
                account.Fields.Add("DisplayName");
                UserInfoSelfMantSetting info = new UserInfoSelfMantSetting { UserExclude = exclude };
                info.Fields.Add("DisplayName");
                Assert.Equal(!exclude, account.CanWrite(UserProperty.DisplayName));
                Assert.Equal(exclude, account.CanWrite(UserProperty.Account));
                Assert.Equal(!exclude, info.CanWrite(UserProperty.DisplayName));
                Assert.Equal(exclude, info.CanWrite(UserProperty.Account));
            }
        }
    }
}
