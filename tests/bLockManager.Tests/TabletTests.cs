/*
 * Seeds two access logs on the same lock, one two hours and one an hour before Store.Now. It then
 * signs in on a tablet, which opens on History. There the default order puts Bob above Alice, and
 * tapping the User header reverses it. A member who signs in afterwards gets Access denied, but
 * can still open a lock from the tablet's lock list.
 */
extern alias server;

using System.Threading.Tasks;
using DraneTra.ClientLibrary.API.v0.DTO.LockAccessLogs;
using Xunit;
using Store = server::DraneTraServer.Store;

namespace bLockManager.Tests
{
    public class TabletTests
    {
        [Fact]
        public async Task ATabletLandsOnHistorySortsByAHeaderAndOpensALockFromItsOwnList()
        {
            await using var server = await TestServer.StartAsync();
            // The tuples give the user id, the first name and the log's age in hours; both logs
            // use the same lock and barrel.
            foreach (var (userId, name, hours) in new[] { (3, "Bob", 2), (2, "Alice", 1) })
                server.Server.Store.AccessLogs.Add(new LockAccessLogDto
                {
                    LockAccessLogId = server.Server.Store.NewId(),
                    Timestamp = Store.Now.AddHours(-hours),
                    User = new LockAccessLogDto.UserDto { UserId = userId, FirstName = name, LastName = "Member" },
                    Lock = new LockAccessLogDto.LockDto { LockId = 1, Name = "Main entrance" },
                    LockBarrel = new LockAccessLogDto.LockBarrelDto { LockBarrelId = 1, Description = "Front door" }
                });
            using var host = server.SignIn(tablet: true);
            host.WaitFor("== History ==");
            // The regexes require Bob's line directly above Alice's, and the reverse after sorting
            // by the User header.
            Assert.Matches("Bob Member.*\n.*Alice Member", host.WaitFor("Alice Member"));
            Assert.Matches("Alice Member.*\n.*Bob Member", host.Tap("[User]"));

            host.Type("menu");
            host.Tap("[Logout]");
            host.Enter("User name", "alice");
            host.Enter("Password", "alice123");
            host.Tap("[Login]");
            // The member's sign-in raises Access denied, which OK dismisses, yet the menu still
            // leads to the lock list.
            host.WaitFor("[alert] Access denied");
            host.Type("OK");
            host.Type("menu");
            host.Tap("[Open a lock]");
            host.WaitFor("== LockAccessListPageTablet ==");
            host.WaitFor("Back door");
            host.Tap("Main entrance");
            host.WaitFor("== LockAccessPage ==");
            // Tapping the closed lock image must bring up the open handle.
            host.Tap("[lock_120x214_closed.png]");
            host.WaitFor("(openHandle.png)");
        }
    }
}
