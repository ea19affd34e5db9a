/*
 * Tests of the Roles pages. OpenRoles signs in and opens Roles from the dashboard menu. Each test
 * then pages, searches, adds, edits or deletes roles on screen, and adds to or reads the server's
 * role store through the extern alias server. The fixed Owner role and a member without privileges
 * are checked for what they are not offered.
 */
extern alias server;

using System.Linq;
using System.Threading.Tasks;
using DraneTra.ClientLibrary.API.v0.Constants;
using Xunit;
using Role = server::DraneTraServer.Role;

namespace bLockManager.Tests
{
    public class RolesTests
    {
        private static HostSession OpenRoles(TestServer server, string user = "admin", string password = "admin123")
        {
            var host = server.SignIn(user, password);
            host.WaitFor("== Dashboard ==");
            host.Type("menu");
            host.Tap("[Roles]");
            return host;
        }

        [Fact]
        public async Task ListIsPagedSearchedRefreshedAndOpensARole()
        {
            await using var server = await TestServer.StartAsync();
            // Thirty extra roles spread the list over more pages; Last shows Team 30 without
            // Owner.
            for (var i = 1; i <= 30; i++)
                server.Server.Store.Roles.Add(new Role { OrganisationRoleId = 100 + i, Name = $"Team {i}" });
            using var host = OpenRoles(server);
            Assert.Contains("* 2", host.WaitFor("Owner"));
            Assert.DoesNotContain("Team 30", host.Screen);
            Assert.Contains("Team 30", host.Tap("[Last]"));
            Assert.DoesNotContain("Owner", host.Screen);

            // The search "member" keeps the Member role, whose description is "Opens the doors",
            // and drops every Team role.
            host.Enter("Search", "member");
            Assert.DoesNotContain("Team", host.WaitFor("Opens the doors"));
            // Added straight to the store, this role appears after <Refresh> because it also
            // matches the search.
            server.Server.Store.Roles.Add(new Role { OrganisationRoleId = 200, Name = "Members' guests" });
            host.Tap("<Refresh>");
            host.WaitFor("Members' guests");

            host.Tap("Opens the doors");
            Assert.Contains("== Role details ==", host.Screen);
            Assert.Contains("[Edit]", host.Screen);
        }

        [Fact]
        public async Task AddsARoleWithPrivilegesAfterTheChecks()
        {
            await using var server = await TestServer.StartAsync();
            using var host = OpenRoles(server);
            host.Tap("<Add>");
            // Saving without a name is refused with an alert.
            Assert.Contains("[alert] Error: The name is required.", host.Tap("save.png"));
            host.Type("OK");
            // Typing a number and text fills that entry directly: element 5 takes the name and
            // element 7 the description.
            host.Type("5 Guards");
            host.Type("7 Night shift");
            host.Tap("* ViewLocks");
            host.Tap("* ViewAccessHistory");
            Assert.Contains("[alert] Success: The role was created successfully.", host.Tap("save.png"));
            // The list prints the name and the description separated by two spaces.
            Assert.Contains("Guards  Night shift", host.Type("OK"));

            var guards = server.Server.Store.Roles.Single(r => r.Name == "Guards");
            // Exactly the two tapped privileges are stored, in this order.
            Assert.Equal(new[] { Privilege.ViewLocks, Privilege.ViewAccessHistory }, guards.Privileges);
        }

        [Fact]
        public async Task DetailsAreEditedAbortedSavedAndDeleted()
        {
            await using var server = await TestServer.StartAsync();
            using var host = OpenRoles(server);
            host.Tap("Opens the doors");
            host.Tap("[Edit]");
            // Abort restores the name Member.
            host.Enter(": Member_", "Guest");
            host.Tap("[Abort]");
            Assert.Contains("  Member\n", host.Screen);
            host.Tap("[Edit]");
            host.Enter(": Opens the doors", "Sees the locks");
            // Member ends with ViewLocks alone, so this tap added it.
            host.Tap("* ViewLocks");
            host.Tap("[Save]");
            Assert.Contains("[alert] Success: The role was modified successfully.", host.Screen);
            Assert.Contains("Member  Sees the locks", host.Type("OK"));
            var member = server.Server.Store.Roles.Single(r => r.Name == "Member");
            Assert.Equal(new[] { Privilege.ViewLocks }, member.Privileges);

            Assert.Contains("* ViewLocks", host.Tap("Sees the locks"));
            host.Tap("[Delete]");
            // Delete asks for confirmation. After Yes, the role leaves both the list and the
            // store.
            Assert.Contains("[alert] Success: The role was deleted successfully.", host.Type("Yes"));
            Assert.DoesNotContain("Member", host.Type("OK"));
            Assert.DoesNotContain(member, server.Server.Store.Roles);
        }

        [Fact]
        public async Task AFixedSystemRoleOffersNoEditOrDelete()
        {
            await using var server = await TestServer.StartAsync();
            using var host = OpenRoles(server);
            // The Owner role, found by its description, lists its privileges but offers neither
            // Edit nor Delete.
            host.Tap("Owns the organisation");
            Assert.Contains("This is a fixed system role; it cannot be changed.", host.Screen);
            Assert.Contains("* RemoveKeycardTemplate", host.Screen);
            Assert.DoesNotContain("[Edit]", host.Screen);
            Assert.DoesNotContain("[Delete]", host.Screen);
        }

        [Fact]
        public async Task AMemberWithoutPrivilegesIsToldAccessDenied()
        {
            await using var server = await TestServer.StartAsync();
            // For alice the Roles page gives the access-denied alert at once.
            using var host = OpenRoles(server, "alice", "alice123");
            Assert.Contains("[alert] Access denied: You might be part of a group with no access to this function.", host.Screen);
        }
    }
}
