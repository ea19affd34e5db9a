/*
 * End-to-end tests of opening locks. Each test starts a TestServer and signs alice in through a
 * HostSession. It then reaches the lock list from the dashboard menu and reads the printed
 * screens. Some tests replace the default scanned locks with a JSON file passed as bleLocks.
 * Others change the server's access right, or stop the server, before a lock is chosen. The
 * results are checked on screen, in the server's key use count and in its access log.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DraneTra.ClientLibrary.API.v0.Constants;
using Xunit;

namespace bLockManager.Tests
{
    public class LockAccessTests
    {
        /// <summary>
        /// Signs alice in and opens the lock list (the phone's LockAccessListPage).
        /// </summary>
        private static HostSession OpenLockList(TestServer server, string bleLocks = null)
        {
            // bleLocks is handed on to SignIn; null keeps the default set of scanned locks.
            // Waiting for "Main entrance" makes sure the list is filled before the caller taps in
            // it.
            var host = server.SignIn("alice", "alice123", bleLocks: bleLocks);
            host.WaitFor("== Dashboard ==");
            host.Type("menu");
            host.Tap("[Open a lock]");
            host.WaitFor("Main entrance");
            return host;
        }

        /// <summary>
        /// Writes the JSON to a new temporary directory on each call, so tests never share a locks
        /// file. The returned path is what OpenLockList takes as bleLocks.
        /// </summary>
        private static string LocksFile(string json)
        {
            var path = Path.Combine(Directory.CreateTempSubdirectory("blockmanager-locks-").FullName, "locks.json");
            File.WriteAllText(path, json);
            return path;
        }

        [Fact]
        public async Task ScanNamesKnownLocksAndCancelDropsAStuckConnection()
        {
            await using var server = await TestServer.StartAsync();
            // The first lock has two barrels and an offline key, and it refuses status requests
            // while servicing; the second gives only a signal strength.
            var locks = LocksFile("[{\"name\":\"GALNEREL Main entrance\",\"systemId\":\"0011223344556677\",\"barrels\":2,\"offlineKey\":\"202122232425262728292A2B2C2D2E2F\",\"servicing\":true}," +
                "{\"name\":\"GALNEREL Storage\",\"systemId\":\"8899AABBCCDDEEFF\",\"rssi\":-70}]");
            using var host = OpenLockList(server, locks);
            // Each barrel is its own element: the lock name, with the barrel on the next line. The
            // list is complete once the second barrel, "Back door", shows. The second lock is
            // listed under its system id alone.
            Assert.Contains("* (lock.png) Main entrance\nFront door\n0011223344556677 (signal_1.png)", host.WaitFor("Back door"));
            Assert.Contains("* (lock.png) 8899AABBCCDDEEFF (signal_2.png)", host.Screen);
            // A refresh rebuilds the list, so the wait for the last barrel repeats.
            host.Type("refresh");
            host.WaitFor("Back door");

            // A lock in service refuses the status request: the connection stays until cancelled.
            host.Tap("Main entrance");
            // Tap matched the first numbered line holding "Main entrance", which is the front door
            // element. While the status request hangs, the page shows its progress text next to
            // the cancel button.
            Assert.Contains("Requesting status...", host.WaitFor("[Cancel Connection]"));
            host.Tap("[Cancel Connection]");
            // Cancelling drops the connection, and the list goes back to searching without the
            // cancel button before the locks are found again.
            Assert.DoesNotContain("[Cancel Connection]", host.WaitFor("Searching ..."));
            host.WaitFor("Back door");
        }

        [Fact]
        public async Task SelectingAKnownLockShowsItsStateAndWhetherTheMemberMayOpenIt()
        {
            await using var server = await TestServer.StartAsync();
            using var host = OpenLockList(server);
            host.Tap("Main entrance");
            // The open handle is faded and the closed one shown, so the lock reads as closed. The
            // closed lock image is the element that opens it.
            var page = host.WaitFor("== LockAccessPage ==");
            Assert.Contains("(openHandle.png, faded)", page);
            Assert.Contains("(closedHandle.png)", page);
            Assert.Contains("[lock_120x214_closed.png]", page);
            // The signal indicator can arrive after the page itself, hence a separate wait.
            host.WaitFor("(signal_1.png)");

            // The back door is in the offline data, but alice has no access right on it.
            host.Type("back");
            // The barrel name sits on the unnumbered line under the element, so Tap("Back door")
            // would find no element. The test checks that element 2 is the back door and then
            // types its number directly.
            Assert.Contains("  2  * (lock.png) Main entrance\nBack door", host.WaitFor("Back door"));
            host.Type("2");
            // Without an access right on that barrel, the page offers no open button and names the
            // missing right.
            Assert.DoesNotContain("[lock_120x214_closed.png]", host.WaitFor("no valid access right"));
        }

        [Fact]
        public async Task OpensWithTheServersKeyAndLogsTheOpening()
        {
            await using var server = await TestServer.StartAsync();
            using var host = OpenLockList(server);
            host.Tap("Main entrance");
            host.WaitFor("== LockAccessPage ==");
            // Tapping the closed lock image opens it with the key from the server. The handle
            // turns open and then closed again, and the relock is given up to 30 seconds.
            host.Tap("[lock_120x214_closed.png]");
            host.WaitFor("(openHandle.png)");
            host.WaitFor("(closedHandle.png)", 30);
            // The server counts exactly one use of alice's only access right.
            Assert.Equal(1u, server.Server.Store.AccessRights.Single().CurrentKeyUseCount);

            // Log entries reach the store after the screen has changed. The store is therefore
            // polled every 200 ms for up to 10 seconds until four entries are in; the asserted
            // order is the whole open-and-relock cycle.
            var end = DateTime.Now.AddSeconds(10);
            while (server.Server.Store.AccessLogs.Count < 4 && DateTime.Now < end)
                await Task.Delay(200);
            Assert.Equal(new[] { LockAccessAction.OpeningPossible, LockAccessAction.Opened, LockAccessAction.OpeningNotPossible, LockAccessAction.Locked },
                server.Server.Store.AccessLogs.Select(l => l.Action));
            // The first entry is tied to the access right with id 1.
            Assert.Equal(1, server.Server.Store.AccessLogs[0].AccessRight.AccessRightId);
        }

        [Fact]
        public async Task WithTheServerStoppedTheOfflineKeyOpensWithinTheOfflineAvailability()
        {
            await using var server = await TestServer.StartAsync();
            using var host = OpenLockList(server);
            // Stopping the server after the list has loaded leaves the app only its offline data,
            // and the lock still opens.
            await server.Server.StopAsync();
            host.Tap("Main entrance");
            host.WaitFor("== LockAccessPage ==");
            host.Tap("[lock_120x214_closed.png]");
            host.WaitFor("(openHandle.png)");
        }

        [Fact]
        public async Task RefusesOutsideTheDateWeekdayDailyWindowAndOfflineAvailability()
        {
            // Taken once, so every rule is built against the same moment.
            var now = DateTime.Now;
            // Each rule gets a fresh server with one access right changed before sign-in. Rule 0
            // starts tomorrow, and rule 1 clears today's weekday field through reflection (on a
            // Tuesday, the field OnTuesday). Rule 2 allows only a window one to two hours from
            // now, and rule 3 sets offline availability to zero.
            for (var rule = 0; rule < 4; rule++)
            {
                await using var server = await TestServer.StartAsync();
                var right = server.Server.Store.AccessRights.Single();
                if (rule == 0) right.Start = now.AddDays(1);
                if (rule == 1) right.GetType().GetField("On" + now.DayOfWeek).SetValue(right, false);
                if (rule == 2) (right.DayStartTime, right.DayEndTime) = (now.AddHours(1).TimeOfDay, now.AddHours(2).TimeOfDay);
                if (rule == 3) right.OfflineAvailability = 0;
                using var host = OpenLockList(server);
                // Rule 3 only matters offline, so the server is stopped after the list loads.
                if (rule == 3) await server.Server.StopAsync();
                host.Tap("Main entrance");
                // Rules 0 to 2 are refused as soon as the lock is selected. Rule 3 reaches the
                // page and is refused only on the opening attempt, with an alert.
                if (rule < 3)
                {
                    Assert.DoesNotContain("[lock_120x214_closed.png]", host.WaitFor("no valid access right"));
                    continue;
                }
                host.WaitFor("== LockAccessPage ==");
                host.Tap("[lock_120x214_closed.png]");
                host.WaitFor("[alert] No valid authorization: The lock could not be opened because there is no valid access right.");
            }
        }

        [Fact]
        public async Task PassiveLockChargesFirstAndDisconnectOrADroppedConnectionGoBack()
        {
            await using var server = await TestServer.StartAsync();
            // A passive lock whose session lasts 10 seconds.
            var locks = LocksFile("[{\"name\":\"GALNEREL Main entrance\",\"systemId\":\"0011223344556677\",\"offlineKey\":\"202122232425262728292A2B2C2D2E2F\",\"passive\":true,\"sessionSeconds\":10}]");
            using var host = OpenLockList(server, locks);
            host.Tap("Main entrance");
            // The open button comes once the charging animation (5 s by default) has run.
            Assert.DoesNotContain("[lock_120x214_closed.png]", host.WaitFor("== LockAccessPage =="));
            // The open button appears after the charging delay, which fits within WaitFor's 20
            // seconds.
            host.WaitFor("[lock_120x214_closed.png]");
            // Disconnect returns to the list at once.
            host.Tap("[Disconnect]");
            host.WaitFor("== LockAccessListPage ==");
            host.Tap("Main entrance");
            // Nothing is tapped on the second visit. The session from the JSON ends after 10
            // seconds, and the dropped connection sends the app back to the list within WaitFor's
            // 20 seconds.
            host.WaitFor("== LockAccessPage ==");
            host.WaitFor("== LockAccessListPage ==");
        }
    }
}
