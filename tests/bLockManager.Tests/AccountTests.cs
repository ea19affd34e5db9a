/*
 * Tests of the account and settings pages for signed-in members. The first test writes its own
 * invitation file with the server's Invite.Write and opens the app on it, then checks that the
 * organisation's e-mail and website are handed to the host as text. The other tests sign in
 * directly and check the roles and access rights lists, the password change with its alerts, and
 * that the settings switch survives a logout.
 */
extern alias server;

using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace bLockManager.Tests
{
    public class AccountTests
    {
        [Fact]
        public async Task AccountShowsTheUserTheBarrelsAndTheOrganisationFromItsInvitation()
        {
            await using var server = await TestServer.StartAsync();
            // The server's own invitation carries the organisation's address, e-mail and website.
            var invitation = Path.Combine(Directory.CreateTempSubdirectory("blockmanager-invite-").FullName, "demo.invite");
            server::DraneTraServer.Invite.Write(invitation, server.Server);
            // The session starts from the invitation rather than TestServer.SignIn, so the login
            // form is filled in by hand.
            using var host = new HostSession(invitation);
            host.Type("Ok");
            host.Enter("Organisation", "Demo Organisation");
            host.Enter("User name", "alice");
            host.Enter("Password", "alice123");
            host.Tap("[Login]");
            host.WaitFor("== Dashboard ==");
            host.Type("menu");
            host.Tap("[Account]");
            host.WaitFor("Connected");
            Assert.Contains("alice@demo.example", host.Screen);
            Assert.Contains("[Available access rights [2]]", host.Screen);

            host.Tap("[arrow_right.png]");
            Assert.Contains("Main street 1, 12345 Demo Town", host.Screen);
            // Tapping the e-mail and the website opens nothing on this machine; each becomes a
            // line of text marked as handed to the phone.
            Assert.Contains("[handed to the phone] mail to office@demo.example", host.Tap("[office@demo.example]"));
            Assert.Contains("[handed to the phone] browser: https://www.demo.example/", host.Tap("[https://www.demo.example]"));
        }

        [Fact]
        public async Task ShowsMyRolesAndMyAccessRights()
        {
            await using var server = await TestServer.StartAsync();
            using var host = server.SignIn("alice", "alice123");
            host.WaitFor("== Dashboard ==");
            host.Type("menu");
            host.Tap("[Account]");
            // The screen after typing 16 lists Alice's role, Member.
            Assert.Contains("* (icon_config.png) Member", host.Type("16"));
            host.Type("back");

            host.Tap("[Available access rights");
            Assert.Contains("Back door", host.Screen);
            host.Type("1");
            Assert.Contains("0011223344556677", host.Screen);
            Assert.Contains("Front door", host.Screen);
            Assert.Contains("Alice front door 01.01.2026 - 31.12.2099", host.Screen);
        }

        [Fact]
        public async Task SettingsChangeThePasswordKeepTheBiometricSwitchAndLogOut()
        {
            await using var server = await TestServer.StartAsync();
            using var host = server.SignIn("bob", "bob123");
            host.WaitFor("== Dashboard ==");
            host.Type("menu");
            host.Tap("[Account]");
            host.Tap("[Settings]");
            host.Type("8");
            Assert.Contains("b.lock Pro Manager", host.Screen);
            host.Tap("[close.png]");
            host.Type("6");
            Assert.Contains("[Share Information]", host.Screen);
            host.Tap("[close.png]");

            host.Type("4");
            host.Type("4 wrong");
            host.Type("6 newsecret");
            // Fields 4, 6 and 8 take the current, new and repeated password; here the new and
            // repeated ones differ.
            host.Type("8 other");
            Assert.Contains("[alert] Error: The passwords do not match.", host.Tap("[Change password]"));
            host.Type("OK");
            host.Type("8 newsecret");
            // With the repeat fixed, the still-wrong current password is refused, and Retry
            // dismisses that alert.
            host.Tap("[Change password]");
            Assert.Contains("[alert] Error: The current password is wrong.", host.WaitFor("[alert]"));
            host.Type("Retry");
            host.Type("4 bob123");
            host.Tap("[Change password]");
            host.WaitFor("[alert] Success");
            host.Type("OK");
            // The change reaches the server's store, and the login below works with the new
            // password.
            Assert.Equal("newsecret", server.Server.Store.Users.Single(u => u.UserName == "bob").Password);

            // The switch is turned on before logging out, and after signing in again Settings
            // still shows it on.
            host.Tap("(off)");
            host.Tap("[Logout]");
            host.WaitFor("== Login ==");
            host.Enter("User name", "bob");
            host.Enter("Password", "newsecret");
            host.Tap("[Login]");
            host.WaitFor("== Dashboard ==");
            host.Type("menu");
            Assert.Contains("(on)", host.Tap("[Settings]"));
        }
    }
}
