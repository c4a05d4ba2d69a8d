/*
 * Checks in-memory collection helpers: members convert to users and are found by account, steps
 * are found by StepID, and each step's four accounts show a display name.
 */
using System.Linq;
using BPM.Client;
using Xunit;

namespace BPM.Client.Tests
{
    public class CollectionTests
    {
        [Fact]
        public void MembersBecomeUsersAndAreFoundByAccount()
        {
            MemberCollection members = new MemberCollection
            {
                new Member { UserAccount = "ann", UserDisplayName = "Ann" },
                new Member { UserAccount = "bob" },
            };
            UserCollection users = members.ToUserCollection();
            // Each user takes UserAccount and DisplayName. Bob has no display name, so his joined
            // string ends at the slash.
            Assert.Equal(new[] { "ann/Ann", "bob/" }, users.Select(u => u.Account + "/" + u.DisplayName));
            // ContainsUser compares accounts without regard to case.
            Assert.True(members.ContainsUser("ANN"));
            Assert.False(members.ContainsUser("carl"));
            Assert.False(new MemberCollection().ContainsUser("ann"));
        }

        [Fact]
        public void StepsAreFoundByIdAndShowTheirAccountWithoutAFullName()
        {
            BPMStepCollection steps = new BPMStepCollection
            {
                new BPMProcStep { StepID = 4, NodeName = "Approve" },
                new BPMProcStep { StepID = 9, NodeName = "Check" },
            };
            // TryGetItem matches StepID, not list position, and returns null when no step has that
            // id.
            Assert.Equal("Check", steps.TryGetItem(9).NodeName);
            Assert.Null(steps.TryGetItem(5));

            BPMProcStep step = new BPMProcStep
            {
                OwnerAccount = "o", AgentAccount = "a", RecipientAccount = "r", HandlerAccount = "h",
                OwnerFullName = "", AgentFullName = null,
            };
            // An empty or unset full name falls back to the account. Once a full name is set, it
            // is shown instead.
            Assert.Equal(new[] { "o", "a", "r", "h" }, new[] { step.OwnerDisplayName, step.AgentDisplayName, step.RecipientDisplayName, step.HandlerDisplayName });
            step.OwnerFullName = "OU/o";
            step.AgentFullName = "OU/a";
            step.RecipientFullName = "OU/r";
            step.HandlerFullName = "OU/h";
            Assert.Equal(new[] { "OU/o", "OU/a", "OU/r", "OU/h" }, new[] { step.OwnerDisplayName, step.AgentDisplayName, step.RecipientDisplayName, step.HandlerDisplayName });
        }
    }
}
