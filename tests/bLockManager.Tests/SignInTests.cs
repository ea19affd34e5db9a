/*
 * End-to-end sign-in tests drive the app through a HostSession whose Type, Tap, Enter and WaitFor
 * calls act on a text rendering of the screen. They run against an in-process server from
 * TestServer.StartAsync. The assertions check both the returned screen text and the server's
 * Store, so a test covers the UI and the data the server ended up with. Some tests start a second
 * HostSession on the same home directory to check what the first session kept on disk.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace bLockManager.Tests
{
    public class SignInTests
    {
        [Fact]
        public async Task ImportsInvitationsAndRefusesOtherFiles()
        {
            await using var server = await TestServer.StartAsync();
            using var host = new HostSession(server.Invitation);

            // Type("") only returns the current screen, where the invitation handed in at start
            // has already raised the import alert; "Ok" then dismisses it.
            Assert.Contains("[alert] Import successful", host.Type(""));
            host.Type("Ok");
            Assert.Contains("(choose: Demo-Organisation, Demo Organisation)", host.Screen);

            // A plain text file in the session's home shows that importing something that is not
            // an invitation raises no alert and leaves the login page up.
            var other = Path.Combine(host.Home, "notes.txt");
            File.WriteAllText(other, "not an invitation");
            Assert.DoesNotContain("[alert]", host.Type($"import {other}"));
            Assert.Contains("== Login ==", host.Screen);
        }

        [Fact]
        public async Task SignsInAndRemembersTheUserName()
        {
            await using var server = await TestServer.StartAsync();
            string home;
            // The wrong password must produce a failure before the corrected attempt further down.
            using (var host = server.SignIn(password: "wrong"))
            {
                Assert.Contains("Login failed", host.WaitFor("Login failed"));
                // With the password cleared, Login shows the failure as an alert, and Retry
                // dismisses it.
                host.Enter("Password", "");
                Assert.Contains("[alert] Login failed", host.Tap("[Login]"));
                host.Type("Retry");
                host.Enter("Password", "admin123");
                // The toggle is switched before the successful sign-in; the second session below
                // then checks that the user name came back.
                host.Tap("(off)");
                host.Tap("[Login]");
                host.WaitFor("== Dashboard ==");
                // The dashboard counts three users, the number the server's store starts with.
                Assert.Contains("Users: 3", host.Screen);
                // home is captured inside the block because the session is disposed at its end,
                // and a new session has to reuse the same directory.
                home = host.Home;
            }
            // A fresh session on the same home, with no invitation, can only show the user name if
            // the first session saved it.
            using var again = new HostSession(home: home);
            Assert.Contains("User name or e-mail: admin", again.Screen);
        }

        [Fact]
        public async Task ForgottenPasswordIsReplacedAfterSigningInWithTheTemporaryOne()
        {
            await using var server = await TestServer.StartAsync();
            using var host = new HostSession(server.Invitation);
            host.Type("Ok");
            host.Enter("Organisation", "Demo Organisation");
            host.Tap("[Forgot password?]");
            // The field is found by its empty-value label ": _", which is the e-mail box of the
            // forgotten-password form.
            host.Enter(": _", "alice@demo.example");
            host.Tap("[Request new password]");
            host.WaitFor("[alert] Success");
            host.Type("OK");

            // The temporary password is read from the server's Store, not from any screen.
            var temporary = server.Server.Store.Users.Single(u => u.UserName == "alice").Password;
            host.Enter("User name", "alice");
            host.Enter("Password", temporary);
            host.Tap("[Login]");
            host.WaitFor("Set new password");
            // Both numbered Type calls enter the same value so the new password and its repetition
            // match.
            host.Type("3 newsecret");
            host.Type("5 newsecret");
            host.Tap("[Set new password]");
            host.WaitFor("[alert] Success: A new password was set successfully.");
            host.Type("OK");
            host.WaitFor("== Dashboard ==");
            // The new password must have reached the server's Store, not just passed the form.
            Assert.Equal("newsecret", server.Server.Store.Users.Single(u => u.UserName == "alice").Password);
        }

        [Fact]
        public void DeviceInformationIsShownAndMailed()
        {
            using var host = new HostSession();
            // The Device ID is the last space-separated word of the one screen line that mentions
            // it; Single throws if that line is missing or repeated.
            var id = host.Screen.Split('\n').Single(l => l.Contains("Device ID")).Split(' ').Last();
            host.Tap("[Device info]");
            Assert.Contains(id, host.Screen);
            // The shared mail must carry the same ID that was read from the start screen, together
            // with the app version.
            Assert.Contains($"[handed to the phone] mail to : My b.lock Client Device ID / Application Version: 1.0.0 DeviceID: {id}", host.Tap("[Share Information]"));
        }

        [Fact]
        public async Task BiometricSignInUsesTheLoginSavedAfterAPasswordSignIn()
        {
            await using var server = await TestServer.StartAsync();
            using var host = server.SignIn();
            host.WaitFor("== Dashboard ==");
            host.Type("menu");
            host.Tap("[Settings]");
            // Once the setting is on, the login page must not yet offer biometric login, because
            // no login has been saved since the setting changed.
            host.Tap("(off)");
            host.Tap("[Logout]");
            Assert.DoesNotContain("[Biometric login]", host.WaitFor("== Login =="));

            // A password sign-in with the setting on saves the login that the biometric button
            // later relies on.
            host.Enter("User name", "admin");
            host.Enter("Password", "admin123");
            host.Tap("[Login]");
            host.WaitFor("== Dashboard ==");
            host.Type("menu");
            host.Tap("[Logout]");
            // The biometric button has to reach the dashboard without any password being entered.
            host.Tap("[Biometric login]");
            host.WaitFor("== Dashboard ==");
        }

        [Fact]
        public async Task EditServersDeletesTheChosenOrganisation()
        {
            await using var server = await TestServer.StartAsync();
            using var host = new HostSession(server.Invitation);
            host.Type("Ok");
            host.Tap("[Edit servers]");
            // In edit mode, tapping the entry asks for a confirmation that names it, and "Yes"
            // deletes it.
            host.Tap("* Demo-Organisation");
            Assert.Contains("[alert] Delete server: Delete Demo-Organisation?", host.Screen);
            host.Type("Yes");
            Assert.DoesNotContain("Demo-Organisation", host.Screen);
            // Closing the editor checks that the login page no longer lists the deleted entry
            // either.
            host.Tap("[close.png]");
            Assert.DoesNotContain("Demo-Organisation", host.Screen);
        }

        [Fact]
        public async Task MenuOpensEveryPageAndLogsOut()
        {
            await using var server = await TestServer.StartAsync();
            using var host = server.SignIn();
            host.WaitFor("== Dashboard ==");
            // Each pair is a menu entry and the page title it must open. Some titles, such as
            // UsersPage, differ from the entry text. Dashboard comes last so the loop ends back on
            // the start page before logout.
            foreach (var (entry, title) in new[] { ("History", "History"), ("Users", "UsersPage"), ("Roles", "Roles"), ("Locks", "Locks"), ("Access rights", "Access rights"), ("Events", "Events"), ("Open a lock", "LockAccessListPage"), ("Account", "AccountPage"), ("Settings", "Settings"), ("Dashboard", "Dashboard") })
            {
                host.Type("menu");
                Assert.Contains($"== {title} ==", host.Tap($"[{entry}]"));
            }
            host.Type("menu");
            Assert.Contains("== Login ==", host.Tap("[Logout]"));
        }
    }
}
