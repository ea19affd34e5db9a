/*
 * Tests of the Locks pages, run against a TestServer whose store is reached through the extern
 * alias server. Each test signs in and opens Locks from the dashboard menu through OpenLocks. It
 * then lists, searches, edits, deletes or adds locks on screen and checks the server's store
 * directly. Adding goes through SelectLock, which picks a scanned lock and reports whether the app
 * found it unconfigured. Create then fills in the name and keys.
 */
extern alias server;

using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DraneTra.ClientLibrary.API.v0.Constants;
using Xunit;

namespace bLockManager.Tests
{
    public class LocksTests
    {
        /// <summary>
        /// Defaults to the admin account; passing alice tests a member's privileges.
        /// </summary>
        private static HostSession OpenLocks(TestServer server, string user = "admin", string password = "admin123")
        {
            var host = server.SignIn(user, password);
            host.WaitFor("== Dashboard ==");
            host.Type("menu");
            host.Tap("[Locks]");
            host.WaitFor("== Locks ==");
            return host;
        }

        [Fact]
        public async Task ListsLocksPageByPageSearchedAndRefreshed()
        {
            await using var server = await TestServer.StartAsync();
            var locks = server.Server.Store.Locks;
            // Twenty-five more locks, Door 01 to Door 25, each with its own system id, so the list
            // needs more than one page. Door 24 is on the first page, and Door 25 appears only
            // after Forward, where the seeded Main entrance is gone.
            for (var i = 1; i <= 25; i++)
                locks.Add(new server::DraneTraServer.Lock { LockId = 100 + i, Name = $"Door {i:00}", SystemId = new byte[] { 0xAA, 0, 0, 0, 0, 0, 0, (byte)i } });
            using var host = OpenLocks(server);

            host.WaitFor("Door 24");
            Assert.DoesNotContain("Door 25", host.Screen);
            host.Tap("[Forward]");
            host.WaitFor("Door 25");
            Assert.DoesNotContain("Main entrance", host.Screen);

            host.Type("refresh");
            host.Enter("Search", "Door 07");
            host.WaitFor("Door 07");
            Assert.DoesNotContain("Door 25", host.Screen);
            // locks[0] is the lock the store held before the loop. Renamed to contain "Door 07",
            // it joins the search result once <Refresh> reloads the list.
            locks[0].Name = "Door 07 front";
            host.Tap("<Refresh>");
            host.WaitFor("Door 07 front");

            host.Tap("Door 07 front");
            // Its details show system id 0011223344556677, so the renamed entry is the seeded
            // lock.
            host.WaitFor("0011223344556677");
            Assert.Contains("== Lock details ==", host.Screen);
        }

        [Fact]
        public async Task EditsAbortsAndDeletesALock()
        {
            await using var server = await TestServer.StartAsync();
            var store = server.Server.Store;
            using var host = OpenLocks(server);
            host.WaitFor("Main entrance");
            host.Tap("Main entrance");
            // The admin sees the lock's key in the details.
            host.WaitFor("202122232425262728292A2B2C2D2E2F");

            host.Tap("[Edit]");
            // Entries are found by their current value followed by the underscore. The spaces
            // typed around the new name are trimmed on save.
            host.Enter(": Main entrance_", "  Main gate ");
            host.Enter(": Back door_", "Garage");
            // Tap takes the first trash element, which belongs to the first handle. After Yes that
            // handle is gone: Garage becomes handle 1, and the added handle, with no description,
            // becomes handle 2. The store's only access right is gone after the save.
            host.Tap("[(trash.png)]");
            host.Type("Yes");
            host.Tap("[Add handle]");
            host.Tap("[Save]");
            host.WaitFor("[alert] Success: The lock was modified successfully.");
            host.Type("OK");
            var saved = store.Locks.Single();
            Assert.Equal("Main gate", saved.Name);
            Assert.Equal(new (byte, string)[] { (1, "Garage"), (2, null) }, saved.LockBarrels.Select(b => (b.Index, b.Description)));
            Assert.Empty(store.AccessRights);

            host.WaitFor("Main gate");
            host.Tap("Main gate");
            host.WaitFor("Garage");
            host.Tap("[Edit]");
            host.Enter(": Main gate_", "Other");
            // Abort drops the unsaved name.
            host.Tap("[Abort]");
            Assert.Contains("Main gate", host.Screen);
            Assert.DoesNotContain("Other", host.Screen);

            // No keeps the lock; only Yes deletes it from the store.
            host.Tap("[Delete]");
            host.WaitFor("[alert] Delete lock");
            host.Type("No");
            Assert.Single(store.Locks);
            host.Tap("[Delete]");
            host.WaitFor("[alert] Delete lock");
            host.Type("Yes");
            host.WaitFor("[alert] Success: The lock was deleted successfully.");
            Assert.Empty(store.Locks);
        }

        [Fact]
        public async Task KeysAreShownAndSavedOnlyWithTheirPrivileges()
        {
            await using var server = await TestServer.StartAsync();
            var store = server.Server.Store;
            // The Member role is given ViewLocks and UpdateLock, so alice may open and edit locks.
            store.Roles.Single(r => r.Name == "Member").Privileges.AddRange(new[] { Privilege.ViewLocks, Privilege.UpdateLock });
            var keys = store.Locks.Single().OfflineKey;
            using var host = OpenLocks(server, "alice", "alice123");
            host.WaitFor("Main entrance");
            host.Tap("Main entrance");
            host.WaitFor("0011223344556677");
            // No device key is shown to her, and saving a new name leaves the stored offline key
            // as it was.
            Assert.DoesNotContain("Device key", host.Screen);

            host.Tap("[Edit]");
            host.Enter(": Main entrance_", "Main gate");
            host.Tap("[Save]");
            host.WaitFor("[alert] Success: The lock was modified successfully.");
            Assert.Equal("Main gate", store.Locks.Single().Name);
            Assert.Equal(keys, store.Locks.Single().OfflineKey);
        }

        /// <summary>
        /// Selects a scanned lock on the Add lock page; returns whether the app found it not
        /// configured.
        /// </summary>
        private static bool SelectLock(HostSession host, string systemId)
        {
            // The lock is chosen from the scan list, and its id then fills the 16-character entry.
            // An unconfigured lock raises an alert, dismissed here with Ok, before the handles
            // appear.
            host.Tap("[Select lock]");
            host.WaitFor(systemId);
            host.Tap(systemId);
            host.WaitFor($"16 hex characters: {systemId}_");
            if (!host.WaitFor("Lock handles").Contains("[alert] Lock not configured"))
                return false;
            host.Type("Ok");
            return true;
        }

        /// <summary>
        /// Names the selected lock, asks for it to be configured, types its keys and creates it.
        /// </summary>
        private static void Create(HostSession host, string name, string deviceKey, string installationKey)
        {
            host.Enter(": _", name);
            // Types the number of the element just before the "Configure the lock" line, for
            // example 11 when that line is numbered 12.
            host.Type($"{int.Parse(Regex.Match(host.Screen, @"(\d+)  Configure the lock").Groups[1].Value) - 1}");
            // The first "32 hex characters" line takes the device key. The installation key goes
            // to the line that is still empty, which ends in ": _".
            host.Enter("32 hex characters", deviceKey);
            host.Enter("32 hex characters: _", installationKey);
            host.Tap("<Create>");
        }

        [Fact]
        public async Task AddsALockAndConfiguresItOverBluetooth()
        {
            await using var server = await TestServer.StartAsync();
            using var host = OpenLocks(server);
            host.Tap("<Add>");
            host.WaitFor("== Add lock ==");
            // 0011223344556677 is already configured, so no configuration is offered for it.
            Assert.False(SelectLock(host, "0011223344556677"));
            Assert.DoesNotContain("Configure the lock", host.Screen);
            Assert.True(SelectLock(host, "8899AABBCCDDEEFF"));
            // The device key given is 30 hex characters, one byte short. Only that key is
            // reported, and nothing is stored.
            Create(host, "Storage", "A0A1A2A3A4A5A6A7A8A9AAABACADAE", "303132333435363738393A3B3C3D3E3F");
            host.WaitFor("[alert] Error: Please check the following entries");
            Assert.Contains("Device Key (hex values, length: 32)", host.Screen);
            Assert.DoesNotContain("Installation Key", host.Screen);
            Assert.DoesNotContain(server.Server.Store.Locks, l => l.Name == "Storage");
            host.Type("OK");

            // The device key entry now shows its partial value, so it is found by its first two
            // characters.
            host.Enter("32 hex characters: A0", "A0A1A2A3A4A5A6A7A8A9AAABACADAEAF");
            host.Tap("<Create>");
            host.WaitFor("[alert] Success: The lock was created and has been configured successfully.");
            var added = server.Server.Store.Locks.Single(l => l.Name == "Storage");
            Assert.True(added.IsConfigured);
            // The device key typed in is stored as the lock's online key.
            Assert.Equal("A0A1A2A3A4A5A6A7A8A9AAABACADAEAF", System.Convert.ToHexString(added.OnlineKey));
            host.Type("OK");

            host.WaitFor("== Locks ==");
            host.Tap("<Add>");
            host.WaitFor("== Add lock ==");
            // Once configured, the same lock raises no alert when selected again.
            Assert.False(SelectLock(host, "8899AABBCCDDEEFF"));
        }

        [Fact]
        public async Task ALockThatRefusesTheConfigurationIsCreatedButNotConfigured()
        {
            await using var server = await TestServer.StartAsync();
            using var host = OpenLocks(server);
            host.Tap("<Add>");
            host.WaitFor("== Add lock ==");
            // This lock is listed as unconfigured but refuses the configuration. It is still
            // stored, marked unconfigured.
            Assert.True(SelectLock(host, "1122334455667788"));
            Create(host, "Workshop", "B0B1B2B3B4B5B6B7B8B9BABBBCBDBEBF", "404142434445464748494A4B4C4D4E4F");
            host.WaitFor("[alert] Error: The lock was created but could not be configured.");
            Assert.False(server.Server.Store.Locks.Single(l => l.Name == "Workshop").IsConfigured);
        }
    }
}
