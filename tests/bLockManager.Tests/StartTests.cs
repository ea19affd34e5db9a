/*
 * Starts the app with an invitation and checks that it lands on the login page with the
 * organisation imported and the fields editable. No step here signs in.
 */
using Xunit;

namespace bLockManager.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartsOnTheSignInPageAndImportsTheInvitationHandedIn()
        {
            using var host = new HostSession(HostSession.WriteInvitation("Test Organisation", "http://127.0.0.1:1"));

            Assert.Contains("[alert] Import successful", host.Screen);
            host.Type("Ok");
            Assert.Contains("== Login ==", host.Screen);
            Assert.Contains("Test Organisation", host.Screen);
            host.Enter("Organisation", "Test Organisation");
            host.Enter("User name", "alice");
            Assert.Contains("User name or e-mail: alice", host.Screen);
            Assert.Contains("[Login]", host.Screen);
        }
    }
}
