/*
 * Tests the Users page against the in-process server. It covers paging, search and refresh of the
 * list, creating a user through the form's checks, editing, aborting, saving and deleting, sending
 * an invitation or a temporary password, and the denial shown to a member. OpenUsers signs in and
 * opens the page from the menu. Each test then checks both the screen and the server's Store.
 * Users are added to the Store directly, so the app has to fetch them.
 */
extern alias server;

using System.Linq;
using System.Threading.Tasks;
using Xunit;
using User = server::DraneTraServer.User;

namespace bLockManager.Tests
{
    public class UsersTests
    {
        /// <summary>
        /// Waits for the dashboard before using the menu; the member account is passed in only by
        /// the denial test.
        /// </summary>
        private static HostSession OpenUsers(TestServer server, string user = "admin", string password = "admin123")
        {
            var host = server.SignIn(user, password);
            host.WaitFor("== Dashboard ==");
            host.Type("menu");
            host.Tap("[Users]");
            return host;
        }

        [Fact]
        public async Task ListIsPagedSearchedRefreshedAndOpensAUser()
        {
            await using var server = await TestServer.StartAsync();
            // Thirty extra users with ids 101 to 130 push the list past one page, so No30 is
            // reached only with Forward.
            for (var i = 1; i <= 30; i++)
                server.Server.Store.Users.Add(new User { UserId = 100 + i, UserName = $"extra{i}", Email = $"extra{i}@demo.example", FirstName = "Extra", LastName = $"No{i}" });
            using var host = OpenUsers(server);
            Assert.Contains("* 2", host.WaitFor("Ada Admin"));
            Assert.DoesNotContain("Extra No30", host.Screen);
            Assert.Contains("Extra No30", host.Tap("[Forward]"));
            Assert.DoesNotContain("Ada Admin", host.Screen);

            host.Type("refresh");
            host.Enter("Search", "bob");
            Assert.DoesNotContain("Extra", host.WaitFor("Bob Member"));
            // A user added straight to the Store appears only after Refresh, and the search for
            // "bob" also matches "bobby".
            server.Server.Store.Users.Add(new User { UserId = 200, UserName = "bobby", Email = "bobby@demo.example", FirstName = "Bobby", LastName = "New" });
            host.Tap("<Refresh>");
            host.WaitFor("Bobby New");

            host.Tap("Bob Member");
            Assert.Contains("== User details ==", host.Screen);
            Assert.Contains("bob@demo.example", host.Screen);
        }

        [Fact]
        public async Task AddsAUserWithARoleAfterTheChecks()
        {
            await using var server = await TestServer.StartAsync();
            using var host = OpenUsers(server);
            host.Tap("<Add>");
            host.Tap("save.png");
            host.Type("No");
            // The empty form fails two checks, and both are reported together in one alert.
            Assert.Contains("[alert] Error: The password must have at least 6 characters.\nThe user name is required.", host.Screen);
            host.Type("OK");
            // The numbered Type calls fill the form's fields. The repeat at 17 differs from the
            // password at 15, so saving fails the mismatch check.
            foreach (var (field, value) in new[] { (5, "carol"), (7, "carol@demo.example"), (9, "Carol"), (11, "Clerk"), (13, "ACME"), (15, "secret1"), (17, "secret2") })
                host.Type($"{field} {value}");
            Assert.Contains("[alert] Error: The entered passwords do not match.", host.Tap("save.png"));
            host.Type("OK");
            // With the repeat matching and the Member role chosen, saving asks a question that
            // "Yes" confirms.
            host.Type("17 secret1");
            host.Tap("* Member");
            host.Tap("save.png");
            host.Type("Yes");
            Assert.Contains("[alert] Success: The user was created successfully.", host.Screen);
            Assert.Contains("Carol Clerk carol@demo.example ACME", host.Type("OK"));

            var carol = server.Server.Store.Users.Single(u => u.UserName == "carol");
            // The Store must hold the password entered and exactly one role, whose id is 2.
            Assert.Equal(("secret1", 2), (carol.Password, carol.RoleIds.Single()));
        }

        [Fact]
        public async Task DetailsAreEditedAbortedSavedAndDeleted()
        {
            await using var server = await TestServer.StartAsync();
            using var host = OpenUsers(server);
            host.Tap("Bob Member");
            Assert.Matches(@"Created by\n +\d+  Ada Admin\n", host.Screen);
            host.Tap("[Edit]");
            // Fields are found by label text that shows their current value. Abort must leave the
            // first name as Bob.
            host.Enter(": Bob_", "Robert");
            host.Tap("[Abort]");
            Assert.Contains("  Bob\n", host.Screen);
            host.Tap("[Edit]");
            host.Enter(": Member_", "Builder");
            // Adding Owner to the existing role must give the ids 1 and 2; they are ordered before
            // the comparison.
            host.Tap("* Owner");
            host.Tap("[Save]");
            Assert.Contains("[alert] Success: The user was modified successfully.", host.Screen);
            Assert.Contains("Bob Builder", host.Type("OK"));
            var bob = server.Server.Store.Users.Single(u => u.UserName == "bob");
            Assert.Equal(new[] { 1, 2 }, bob.RoleIds.Order());

            host.Tap("Bob Builder");
            Assert.Matches(@"Updated by\n +\d+  Ada Admin\n", host.Screen);
            host.Tap("[Delete]");
            host.Type("Yes");
            Assert.Contains("[alert] Success: The user was deleted successfully.", host.Screen);
            Assert.DoesNotContain("Bob", host.Type("OK"));
            // The bob object fetched before the delete must no longer be in the Store.
            Assert.DoesNotContain(bob, server.Server.Store.Users);
        }

        [Fact]
        public async Task InvitationAndTemporaryPasswordAreSent()
        {
            await using var server = await TestServer.StartAsync();
            using var host = OpenUsers(server);
            host.Tap("Bob Member");
            Assert.Contains("[alert] Success: A new invitation email has been sent.", host.Tap("[Resend invitation]"));
            host.Type("OK");
            Assert.Contains("[alert] Success: A new password was requested.", host.Tap("[Temporary password]"));
            // Requesting a temporary password must flag the user on the server as having to reset
            // it.
            Assert.True(server.Server.Store.Users.Single(u => u.UserName == "bob").MustResetPassword);
        }

        [Fact]
        public async Task AMemberWithoutPrivilegesIsToldAccessDenied()
        {
            await using var server = await TestServer.StartAsync();
            using var host = OpenUsers(server, "alice", "alice123");
            // The member gets through sign-in and the menu, but the Users page answers with the
            // access-denied alert.
            Assert.Contains("[alert] Access denied: You might be part of a group with no access to this function.", host.Screen);
        }
    }
}
