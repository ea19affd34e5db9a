/*
 * Tests of the dashboard, the access history and the event log, fed by writing access logs and log
 * entries straight into the server's store. Rows counts the list rows of a screen, meaning the
 * lines holding "* (" and "Door", so page sizes and filters can be checked as numbers. Text checks
 * such as "Door 3 " and "  1 entries" include a space so they do not also match "Door 30" or "31
 * entries". The last test checks the alerts shown to a member without the privilege and after the
 * server has stopped.
 */
extern alias server;

using System.Linq;
using System.Threading.Tasks;
using DraneTra.ClientLibrary.API.v0.DTO.LockAccessLogs;
using Xunit;
using Store = server::DraneTraServer.Store;

namespace bLockManager.Tests
{
    public class DashboardTests
    {
        /// <summary>
        /// Lock access logs as the server holds them, by Alice on "Door N", N hours back from now.
        /// </summary>
        static void Seed(TestServer server, params int[] hoursAgo)
        {
            foreach (var hours in hoursAgo)
                server.Server.Store.AccessLogs.Add(new LockAccessLogDto
                {
                    LockAccessLogId = server.Server.Store.NewId(),
                    Timestamp = Store.Now.AddHours(-hours),
                    User = new LockAccessLogDto.UserDto { UserId = 2, FirstName = "Alice", LastName = "Member" },
                    Lock = new LockAccessLogDto.LockDto { LockId = 1, Name = $"Door {hours}" },
                    LockBarrel = new LockAccessLogDto.LockBarrelDto { LockBarrelId = 1, Description = "Front door" }
                });
        }

        static int Rows(string screen) => screen.Split('\n').Count(l => l.Contains("* (") && l.Contains("Door"));

        [Fact]
        public async Task DashboardCountsChartsAndFiltersTheLatestAccess()
        {
            await using var server = await TestServer.StartAsync();
            // Entries 1 and 2 hours back fall in the ≤24h bar and the entry 30 hours back in the
            // ≤48h bar, which gives the chart line asserted below.
            Seed(server, 1, 2, 30);
            using var host = server.SignIn();
            host.WaitFor("Door 30");
            Assert.Contains("Users: 3", host.Screen);
            Assert.Contains("Locks: 1", host.Screen);
            Assert.Contains("Active access rights: 1", host.Screen);
            Assert.Contains("Expired access rights: 0", host.Screen);
            Assert.Contains("[chart] ≤24h 2, ≤48h 1, ≤72h 0, ≤96h 0, ≤120h 0, ≤144h 0, ≤168h 0", host.Screen);
            Assert.Equal(3, Rows(host.Screen));

            // The ≤48h bar filters the list down to its one entry, Door 30, until the filter is
            // cleared.
            Assert.Equal(1, Rows(host.Tap("[≤48h]")));
            Assert.Contains("Door 30", host.Screen);
            Assert.Equal(3, Rows(host.Tap("[Clear filter]")));
            Seed(server, 3);
            // An entry seeded after loading appears only after Refresh.
            Assert.Contains("Door 3 ", host.Tap("<Refresh>"));
            // Each dashboard shortcut opens its page, and the menu leads back to a dashboard that
            // still lists Door 30.
            foreach (var (shortcut, title) in new[] { ("[History]", "History"), ("[Users]", "UsersPage"), ("[Locks]", "Locks"), ("[Access rights]", "Access rights") })
            {
                host.Tap(shortcut);
                host.WaitFor($"== {title} ==");
                host.Type("menu");
                host.Tap("[Dashboard]");
                host.WaitFor("Door 30");
            }
        }

        [Fact]
        public async Task HistoryPagesSearchesAndSortsTheAccessLogs()
        {
            await using var server = await TestServer.StartAsync();
            // Thirty entries, 1 to 30 hours back, make a first page of 25 rows and a second page
            // of 5.
            Seed(server, Enumerable.Range(1, 30).ToArray());
            using var host = server.SignIn();
            host.WaitFor("== Dashboard ==");
            host.Type("menu");
            host.Tap("[History]");
            host.WaitFor("30 entries");
            Assert.Equal(25, Rows(host.Screen));
            // Before any sort is chosen, the first row is the oldest entry, Door 30.
            Assert.Contains("Door 30 ", host.Screen.Split('\n').First(l => l.Contains("Door")));
            Assert.Equal(5, Rows(host.Tap("[Forward]")));
            Assert.Equal(25, Rows(host.Tap("[First]")));
            Assert.Equal(5, Rows(host.Tap("[Last]")));
            Assert.Equal(25, Rows(host.Tap("[Back]")));

            host.Enter("Sort", "Time, newest first");
            // With newest first, the top row is Door 1, one hour back.
            Assert.Contains("Door 1 ", host.Screen.Split('\n').First(l => l.Contains("Door")));
            // Searching "Door 30" leaves one entry; clearing the search brings back all 30, and an
            // entry seeded afterwards is counted only after Refresh.
            Assert.Contains("  1 entries", host.Enter("Search", "Door 30"));
            Assert.Contains("30 entries", host.Enter("Search", ""));
            Seed(server, 31);
            Assert.Contains("31 entries", host.Tap("<Refresh>"));
        }

        [Fact]
        public async Task EventLogPagesSearchesAndOpensItsLinks()
        {
            await using var server = await TestServer.StartAsync();
            var store = server.Server.Store;
            // One entry naming a user, a right, a lock and a role, followed by 25 warnings, makes
            // 26 entries over two pages.
            store.Log(Store.AccessRightLog, Store.Information, "{0} gave {1} on {2} to role {3}", Store.Ref(store.Users[0]), Store.Ref(store.AccessRights[0]), Store.Ref(store.Locks[0]), Store.Ref(store.Roles[1]));
            for (int i = 0; i < 25; i++)
                store.Log(Store.PasswordLog, Store.Warning, "{0} changed the password", Store.Ref(store.Users[2]));
            using var host = server.SignIn();
            host.WaitFor("== Dashboard ==");
            host.Type("menu");
            host.Tap("[Events]");
            host.WaitFor("26 entries");
            // Each placeholder is replaced by the display name of the object it refers to, and the
            // level follows the message.
            Assert.Contains("* Ada Admin gave Alice front door on Main entrance to role Member Info:", host.Screen);
            Assert.DoesNotContain("gave", host.Tap("[Forward]"));
            Assert.Contains("Bob Member changed the password Warning:", host.Screen);
            // Page 2 of the newest first holds the oldest.
            Assert.Contains("gave", host.Enter("Sort", "Time, newest first"));
            // After the search only the "gave" entry is left; each of its four links opens the
            // matching details page, and back returns to the filtered list.
            Assert.Contains("  1 entries", host.Enter("Search", "gave"));

            foreach (var (link, title) in new[] { ("Ada Admin", "User details"), ("Alice front door", "Access right details"), ("Main entrance", "Lock details"), ("Member", "Role details") })
            {
                host.Tap($"link: {link}");
                host.WaitFor($"== {title} ==");
                host.Type("back");
                host.WaitFor("  1 entries");
            }
        }

        [Fact]
        public async Task ListPagesTellAboutMissingPrivilegesAndFailedRequests()
        {
            await using var server = await TestServer.StartAsync();
            // The member's session is closed before the default sign-in; for Alice, History ends
            // in the access-denied alert.
            using (var member = server.SignIn("alice", "alice123"))
            {
                member.WaitFor("== Dashboard ==");
                member.Type("menu");
                member.Tap("[History]");
                member.WaitFor("[alert] Access denied: You might be part of a group with no access to this function.");
            }
            using var host = server.SignIn();
            host.WaitFor("== Dashboard ==");
            // Stopping the server after sign-in makes the next page load fail, which shows as the
            // error alert.
            await server.Server.StopAsync();
            host.Type("menu");
            host.Tap("[Events]");
            host.WaitFor("[alert] Error: The required resources could not be loaded");
        }
    }
}
