/*
 * End-to-end checks of the access rights pages: each test starts an in-process TestServer, drives
 * the app through a HostSession by tapping and typing, and asserts both on the rendered screen and
 * on server.Server.Store. Several tests change the store behind the app's back, so the screen
 * shows the change only after a refresh, or when the server refuses a later request.
 * OpenAccessRights takes every test from sign-in through the menu to the list, and AddRights pads
 * the store so that the list needs more than one page.
 */
extern alias server;

using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using AccessRight = server::DraneTraServer.AccessRight;

namespace bLockManager.Tests
{
    public class AccessRightsTests
    {
        /// <summary>
        /// Signs in with the TestServer's default account and waits for the dashboard before typing
        /// "menu", so the menu command reaches a loaded page.
        /// </summary>
        private static HostSession OpenAccessRights(TestServer server)
        {
            var host = server.SignIn();
            host.WaitFor("== Dashboard ==");
            host.Type("menu");
            host.Tap("[Access rights]");
            return host;
        }

        private static void AddRights(TestServer server, int count, string name)
        {
            var store = server.Server.Store;
            // Needs at least one right already in the store; its Start and End are copied, so the
            // padding rights share its validity period.
            var seed = store.AccessRights[0];
            // Names run from 1 to count, so AddRights(server, 29, "Extra") adds "Extra 1" to
            // "Extra 29", each with a fresh id, user 3 and barrel 2.
            for (int i = 1; i <= count; i++)
                store.AccessRights.Add(new AccessRight { AccessRightId = store.NewId(), Name = $"{name} {i}", UserId = 3, LockBarrelId = 2, Start = seed.Start, End = seed.End });
        }

        [Fact]
        public async Task ListIsPagedSearchedRefreshedAndOpensDetails()
        {
            await using var server = await TestServer.StartAsync();
            AddRights(server, 29, "Extra");
            using var host = OpenAccessRights(server);
            Assert.Contains("* 2", host.WaitFor("Alice front door"));
            // The seeded right plus 29 extras makes 30 rights, and the last one added is not on
            // the first page.
            Assert.DoesNotContain("Extra 29", host.Screen);

            host.Tap("[Forward]");
            host.WaitFor("Extra 29");
            Assert.DoesNotContain("Alice front door", host.Screen);

            host.Enter("Search", "front");
            Assert.DoesNotContain("Extra", host.WaitFor("Alice front door"));

            // The search is cleared before [Last] so that paging covers all rights again.
            host.Enter("Search", "");
            host.Tap("[Last]");
            host.WaitFor("Extra 29");
            // This right is added after the list was loaded, so "Late 1" can only appear if
            // Refresh reads the store again.
            AddRights(server, 1, "Late");
            host.Tap("<Refresh>");
            host.WaitFor("Late 1");

            host.Enter("Search", "front");
            host.Tap("Alice front door");
            Assert.Contains("Front door (1)", host.WaitFor("== Access right details =="));
        }

        [Fact]
        public async Task AddCreatesOneRightPerUserAndBarrel()
        {
            await using var server = await TestServer.StartAsync();
            using var host = OpenAccessRights(server);
            host.Tap("<Add>");
            host.Tap("[Select users]");
            host.Tap("Alice");
            host.Tap("Bob");
            host.Tap("[Select]");
            host.Tap("[Select locks]");
            host.Tap("Front door");
            host.Tap("Back door");
            Assert.Contains("2 lock(s) selected", host.Tap("[Select]"));
            host.Enter("Name: _", "Night shift");
            host.Type("10 2027-01-01");
            // The end date is stored as the last millisecond of that day, 2027-01-31 23:59:59.999,
            // as the assertion below expects.
            host.Type("12 2027-01-31");
            host.Enter("Offline availability:", "120");
            host.Type("16"); // custom weekdays, then Saturday and Sunday off, then custom daily time
            host.Type("28");
            host.Type("30");
            host.Type("32");
            host.Enter("Start hour", "22");
            host.Enter("Start minute", "15");
            host.Enter("End hour", "23");
            host.Enter("End minute", "30");
            host.Tap("<Create>");
            host.WaitFor("[alert] Success: The access right(s) was/were created successfully.");

            var created = server.Server.Store.AccessRights.Where(a => a.Name == "Night shift").ToList();
            // One right per user and barrel: users 2 and 3 crossed with barrels 1 and 2, four in
            // all, ordered by user first.
            Assert.Equal(new[] { (2, 1), (2, 2), (3, 1), (3, 2) }, created.Select(a => (a.UserId, a.LockBarrelId)));
            // With the weekend off, Sunday is false while Friday stays true; the hour and minute
            // fields give the daily window 22:15 to 23:30.
            Assert.All(created, a => Assert.Equal((new DateTime(2027, 1, 1), new DateTime(2027, 1, 31, 23, 59, 59, 999), 120u, false, true, new TimeSpan(22, 15, 0), new TimeSpan(23, 30, 0)),
                (a.Start, a.End, a.OfflineAvailability, a.OnSunday, a.OnFriday, a.DayStartTime.Value, a.DayEndTime.Value)));
            host.Type("OK");
            host.WaitFor("== Access rights ==");
        }

        [Fact]
        public async Task AddKeepsItsChecksAndCancelAndShowsTheServersRefusal()
        {
            await using var server = await TestServer.StartAsync();
            using var host = OpenAccessRights(server);
            host.Tap("<Add>");
            // Create refuses while no user is selected, and typing OK dismisses the alert.
            Assert.Contains("[alert] Error: Please select at least one user.", host.Tap("<Create>"));
            host.Type("OK");
            host.Tap("[Select users]");
            host.Tap("Alice");
            host.Tap("[Select]");
            host.Tap("[Select users]");
            host.Tap("Bob");
            // Closing a picker with close.png drops the picks made since it opened: Bob is
            // discarded and only Alice stays.
            Assert.Contains("1 user(s) selected", host.Tap("[close.png]"));
            host.Tap("[Select locks]");
            host.Tap("Front door");
            // The same holds for locks: Front door was tapped but never confirmed, so no lock is
            // selected.
            Assert.Contains("0 lock(s) selected", host.Tap("[close.png]"));
            Assert.Contains("[alert] Error: Please select at least one lock.", host.Tap("<Create>"));
            host.Type("OK");
            host.Type("10 2027-03-10");
            // An end date before the start is not kept; the end field then shows the start date,
            // 03/10/2027.
            Assert.Contains("12  date: 03/10/2027", host.Type("12 2027-03-01"));

            host.Tap("[Select locks]");
            host.Tap("Back door");
            host.Tap("[Select]");
            // Alice is removed from the server after being picked, so the request names an unknown
            // user; the refusal shows as an alert and the store keeps only its seeded right.
            server.Server.Store.Users.RemoveAll(u => u.UserName == "alice");
            host.Tap("<Create>");
            host.WaitFor("[alert] Error: Unknown user.");
            Assert.Single(server.Server.Store.AccessRights);
        }

        [Fact]
        public async Task DetailsSaveTheEditAfterAnAbortAndDeleteAfterYes()
        {
            await using var server = await TestServer.StartAsync();
            using var host = OpenAccessRights(server);
            host.WaitFor("Alice front door");
            host.Tap("Alice front door");
            host.WaitFor("Front door (1)");
            host.Tap("[Edit]");
            host.Enter("Name: ", "Changed");
            // Abort drops the name change, and the assertion below still finds the original name.
            host.Tap("[Abort]");
            host.Tap("[Edit]");
            host.Type("12 2027-06-30");
            host.Enter("Offline availability:", "240");
            host.Type("30"); // Saturday off, then custom daily time
            host.Type("34");
            host.Enter("Start hour", "6");
            // Only the hours are entered; the stored window is 06:00 to 12:59.
            host.Enter("End hour", "12");
            host.Tap("[Save]");
            host.WaitFor("[alert] Success: The access right was modified successfully.");
            var right = server.Server.Store.AccessRights.Single();
            Assert.Equal(("Alice front door", new DateTime(2027, 6, 30, 23, 59, 59, 999), 240u, false, true, new TimeSpan(6, 0, 0), new TimeSpan(12, 59, 0)),
                (right.Name, right.End, right.OfflineAvailability, right.OnSaturday, right.OnSunday, right.DayStartTime.Value, right.DayEndTime.Value));

            host.Type("OK");
            host.WaitFor("Alice front door");
            host.Tap("Alice front door");
            host.WaitFor("[Delete]");
            host.Tap("[Delete]");
            // Answering No to the confirmation keeps the right; only Yes deletes it.
            host.Type("No");
            Assert.Single(server.Server.Store.AccessRights);
            host.Tap("[Delete]");
            host.Type("Yes");
            host.WaitFor("[alert] Success: The access right was deleted successfully.");
            Assert.Empty(server.Server.Store.AccessRights);
        }

        [Fact]
        public async Task DetailsShowTheServersRefusal()
        {
            await using var server = await TestServer.StartAsync();
            using var host = OpenAccessRights(server);
            host.WaitFor("Alice front door");
            host.Tap("Alice front door");
            host.WaitFor("Front door (1)");
            // The right is removed from the store while its details are open, so both the delete
            // and the save reach a server that no longer has it, and each refusal appears as an
            // alert.
            server.Server.Store.AccessRights.Clear();
            host.Tap("[Delete]");
            host.Type("Yes");
            host.WaitFor("[alert] Error: The object could not be deleted");
            host.Type("OK");
            host.Tap("[Edit]");
            host.Tap("[Save]");
            host.WaitFor("[alert] Error: Access right not found.");
        }
    }
}
