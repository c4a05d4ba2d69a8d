/*
 * Checks that each packable object that can travel alone comes back field for field after a trip
 * through the package format. Each item is saved inside a Define package, a blank instance of the
 * same type is created, and the two byte arrays must differ before the blank reads the saved bytes
 * and match afterwards. A closing check covers the description and title text of the assistant
 * rule built here.
 */
using System;
using System.IO;
using BPM.Client;
using BPM.Client.Security;
using Xunit;

namespace BPM.Client.Tests
{
    public class StandAloneObjectTests
    {
        /// <summary>
        /// Wraps the item in a Define package and saves it to memory. The tests compare these
        /// bytes, so a field that Save writes but Read skips, or the reverse, shows up as a
        /// mismatch.
        /// </summary>
        private static byte[] Packed(IPackableItem item)
        {
            MemoryStream stream = new MemoryStream();
            new Package(PackageType.Define, item).Save(stream);
            return stream.ToArray();
        }

        [Fact]
        public void ObjectsThatTravelAlonePackAndUnpackEqual()
        {
            // Every field gets a value other than its default, so a blank copy packs differently
            // and each field has to survive Save and Read to match again.
            DecisionStep step = new DecisionStep { StepID = "7", StepName = "Check", NoParticipantsAction = NoParticipantsAction.Run, JumpIfProcessed = true, Condition = "x > 1", RelatiedSprite = "s", ControlDataSet = ProcessFileTests.DataSet("Order", "Item") };
            step.Participants.Add(new Participant { SParam1 = "S_boss" });
            step.Rules.Add(new Rule { Name = "R" });
            AssistantRule rule = new AssistantRule();
            rule.ProcessDefine.ProcessName = "Leave";
            rule.Delegators.Add(new Participant { DisplayString = "Ann" });
            URACE allow = new URACE { SIDType = SIDType.Group, SID = "S_G", ACERoleParam2 = "p2", FuncGuid = "f", RSID = "R1", Inherited = true, Inheritable = true, CreateDate = new DateTime(2024, 5, 1), CreateBy = "sa" };
            allow.AllowPermision.Add("Read");
            allow.DenyPermision.Add("Write");
            allow.LeadershipTokenPermision.Add("Lead");
            URACL uracl = new URACL { RSID = "R1" };
            uracl.ACEs.Add(allow);
            RDACL rdacl = new RDACL("Orders", "42");
            rdacl.ACEs.Add(new RDACE { TableName = "Orders", Key = "42", SIDType = SIDType.Account, SID = "S_A", Permision = "Read", LeadershipToken = true, PublicByUser = true, Comments = "c" });
            AccountSelfServicesSetting account = new AccountSelfServicesSetting { UseExclude = true };
            account.Fields.Add("DisplayName");
            UserInfoSelfMantSetting info = new UserInfoSelfMantSetting { UserExclude = true };
            info.Fields.Add("Account");

            IPackableItem[] items =
            {
                step, rule, new SIDPair(SIDType.OU, "S_OU"), new SecurityGroup { GroupName = "Buyers", SID = "S_GS_1" }, rdacl, uracl,
                new UserResourcePermision { RSID = "R1", PermName = "Read", PermDisplayName = "Lesen", LeadershipTokenEnabled = true },
                new CommentItem { StepID = 3, Date = new DateTime(2024, 5, 1, 8, 30, 0), Account = "ann", DisplayName = "Ann", Comment = "ok" },
                account, info,
            };
            foreach (IPackableItem item in items)
            {
                // Activator needs a public parameterless constructor on every listed type,
                // including RDACL, which is built with arguments above.
                IPackableItem copy = (IPackableItem)Activator.CreateInstance(item.GetType());
                // Shows the item isn't all defaults; without this, the equality after Read could
                // pass even if Read did nothing.
                Assert.NotEqual(Packed(item), Packed(copy));
                // The copy reads a freshly packed stream, so the only link between item and copy
                // is the saved bytes.
                copy.Read(new Package(new MemoryStream(Packed(item))));
                Assert.Equal(Packed(item), Packed(copy));
            }

            // The rule's type is never set, so these texts come from its default type plus the
            // process name "Leave" set above; the title joins the two.
            Assert.Equal("通知类办事规则", rule.RuleTypeDesc);
            Assert.Equal("通知：Leave", rule.ToStringTitle());
        }
    }
}
