/*
 * Checks that the app keeps a signed-in user's data in the preferences file, under keys that begin
 * with an organisation guid and the user name. With the server down, the app signs in from that
 * data and queues access logs. When the server returns or the app resumes, it reconnects, posts
 * the queued logs and refetches its data. Outages are made by stopping the in-process server and
 * starting another on the same BaseUrl. StartAgain also carries the old sessions over so the hub
 * connection can resume. Each wait polls for at most 20 seconds, either on the preferences file or
 * by redrawing the screen.
 */
extern alias server;

using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DraneTra.ClientLibrary;
using DraneTra.ClientLibrary.API.v0;
using DraneTra.ClientLibrary.API.v0.DTO.Authentication;
using Newtonsoft.Json.Linq;
using Xunit;

namespace bLockManager.Tests
{
    public class SynchronizationTests
    {
        // Preferences keys of alice's data: organisation guid + user name + item.
        private const string Alice = "5b0f3c2e-8d1a-4f6b-9c3e-2a7d4e1f6b90alice";

        [Fact]
        public async Task SignInKeepsTheOfflineDataAndTheUserUnderTheUsersKeysAndARestartReadsThemBack()
        {
            await using var server = await TestServer.StartAsync();
            string home;
            using (var host = server.SignIn("alice", "alice123"))
            {
                host.WaitFor("== Dashboard ==");
                host.Type("menu");
                host.Tap("[Account]");
                // The Account page must show today's date by the time it reads Connected.
                Assert.Contains($"{DateTime.Now:dd.MM.yyyy}", host.WaitFor("Connected"));
                home = host.Home;

                var preferences = Preferences(home);
                // Each key is the Alice prefix plus an item name. The values are stored as
                // strings, so the casts to string let Contains check their text.
                Assert.Contains("Front door", (string)preferences[Alice + "SUserAccessRights"]);
                Assert.Contains("alice@demo.example", (string)preferences[Alice + "SCurrentUser"]);
                // LastSyncTime is written in yyyy-MM-dd form and must start with today's date.
                Assert.StartsWith($"{DateTime.Now:yyyy-MM-dd}", (string)preferences[Alice + "LastSyncTime"]);
                // The password kept for the offline sign-in is in the secure storage, not here.
                Assert.DoesNotContain("alice123", preferences.ToString());

                // Without the server, signing in again after a logout goes on with the data kept, once.
                host.Type("menu");
                host.Tap("[Logout]");
                // The server is stopped only after logout, so the next sign-in can only succeed
                // from the data kept on the device.
                await server.Server.StopAsync();
                host.Enter("User name", "alice");
                host.Enter("Password", "alice123");
                host.Tap("[Login]");
                host.WaitFor("== Dashboard ==");
                host.Type("menu");
                host.Tap("[Account]");
                // Offline mode still lists the two access rights fetched while online.
                Assert.Contains("[Available access rights [2]]", host.WaitFor("Offline mode"));

                // Once the server is back, the next sign-in leaves the offline mode.
                host.Type("menu");
                host.Tap("[Logout]");
                // A new server on the same BaseUrl brings the service back. Unlike StartAgain, it
                // takes none of the old sessions, so a fresh sign-in is needed. It is disposed at
                // the end of the block.
                await using var restarted = await server::DraneTraServer.Server.StartAsync(server.Server.BaseUrl);
                host.Enter("User name", "alice");
                host.Enter("Password", "alice123");
                host.Tap("[Login]");
                host.WaitFor("== Dashboard ==");
                host.Type("menu");
                host.Tap("[Account]");
                // Connected shows that the sign-in went online again rather than staying offline.
                host.WaitFor("Connected");
            }

            // So does a restart.
            using var again = new HostSession(home: home);
            // The restarted server has already been disposed at the end of the block, so this new
            // session on the kept home can only sign in from the stored data.
            again.Enter("User name", "alice");
            again.Enter("Password", "alice123");
            again.Tap("[Login]");
            again.WaitFor("== Dashboard ==");
            again.Type("menu");
            again.Tap("[Account]");
            Assert.Contains("[Available access rights [2]]", again.WaitFor("Offline mode"));
        }

        [Fact]
        public async Task TheHubReconnectsAfterAServerRestartAndChangesAreRefetched()
        {
            await using var server = await TestServer.StartAsync();
            using var host = server.SignIn("alice", "alice123");
            host.WaitFor("== Dashboard ==");
            host.Type("menu");
            host.Tap("[Account]");
            host.WaitFor("Connected");
            // Stopping the server turns the Account page Offline. StartAgain brings the server
            // back with the old sessions, so the app reconnects without signing in again.
            await server.Server.StopAsync();
            host.WaitFor("Offline");
            await using var restarted = await StartAgain(server.Server);
            host.WaitFor("Connected");

            // The tap target is only the start of the button label, so the count that follows it
            // does not matter.
            host.Tap("[Available access rights");
            Assert.Contains("Front door", host.Screen);
            // An admin client signs in through the client library, using the same organisation
            // guid that begins the Alice keys. It then deletes an access right on the restarted
            // server. Only a pushed change can remove Front door from the open screen.
            var admin = new CommunicationService(restarted.BaseUrl + "/api");
            await new AuthenticationApi(admin).RequestTokenAsync(new RequestTokenDto { UserNameOrEmail = "admin", Password = "admin123", DeviceId = new byte[6], OrganisationGuid = Guid.Parse("5b0f3c2e-8d1a-4f6b-9c3e-2a7d4e1f6b90") });
            Assert.True((await new AccessRightsApi(admin).DeleteAccessRightAsync(1, 1)).Succeeded);
            // WaitWithout keeps redrawing until the text is gone or 20 seconds pass.
            Assert.DoesNotContain("Front door", WaitWithout(host, "Front door"));
        }

        [Fact]
        public async Task LogsTakenWhileTheServerIsDownArePostedOldestFirstAfterARestart()
        {
            await using var server = await TestServer.StartAsync();
            string home;
            using (var host = server.SignIn("alice", "alice123"))
            {
                host.WaitFor("== Dashboard ==");
                host.Type("menu");
                host.Tap("[Open a lock]");
                // The lock page of Main entrance is reached while the server is up. The lock
                // button is tapped only after the server stops, so the access log cannot be
                // posted.
                host.WaitFor("Front door");
                host.Tap("Main entrance");
                host.WaitFor("[lock_120");
                await server.Server.StopAsync();
                host.Tap("[lock_120");
                // Polls the preferences file for up to 20 seconds until the Logs entry exists and
                // holds more than an empty JSON array.
                for (var end = DateTime.Now.AddSeconds(20); (string)Preferences(host.Home)[Alice + "Logs"] is null or "[]" && DateTime.Now < end;)
                    await Task.Delay(200);
                home = host.Home;
            }
            // Logs holds a JSON array as a string, and each entry carries the Action field
            // compared at the end.
            var queued = JArray.Parse((string)Preferences(home)[Alice + "Logs"]);
            Assert.NotEmpty(queued);

            await using var restarted = await server::DraneTraServer.Server.StartAsync(server.Server.BaseUrl);
            // After the restart on the same URL, a new session on the kept home signs in, which
            // must post the queued logs.
            using var again = new HostSession(home: home);
            again.Enter("User name", "alice");
            again.Enter("Password", "alice123");
            again.Tap("[Login]");
            again.WaitFor("== Dashboard ==");
            // Waits until the store holds at least as many logs as were queued, or 20 seconds
            // pass.
            for (var end = DateTime.Now.AddSeconds(20); restarted.Store.AccessLogs.Count < queued.Count && DateTime.Now < end;)
                await Task.Delay(200);
            // The store's logs are ordered by LockAccessLogId and their actions compared with the
            // queue's order, so they must have been posted in the order they were queued.
            Assert.Equal(queued.Select(l => (int)l["Action"]), restarted.Store.AccessLogs.OrderBy(l => l.LockAccessLogId).Take(queued.Count).Select(l => (int)l.Action));
        }

        [Fact]
        public async Task ResumeRefetchesTheOfflineData()
        {
            await using var server = await TestServer.StartAsync();
            using var host = server.SignIn("alice", "alice123");
            host.WaitFor("== Dashboard ==");
            host.Type("menu");
            host.Tap("[Account]");
            host.WaitFor("Connected");
            host.Tap("[Available access rights");
            // Changed behind the app's back: no notification.
            server.Server.Store.AccessRights.Clear();
            host.Type("resume");
            Assert.DoesNotContain("Front door", WaitWithout(host, "Front door"));
        }

        /// <summary>
        /// Starts a stopped server again on its port, with its sessions, as a server keeps them
        /// over a restart.
        /// </summary>
        private static async Task<server::DraneTraServer.Server> StartAgain(server::DraneTraServer.Server old)
        {
            var restarted = await server::DraneTraServer.Server.StartAsync(old.BaseUrl);
            // Each old session points at a user object of the stopped store. It is given the
            // restarted store's user with the same UserId before being added; Single throws if no
            // such user exists.
            foreach (var session in old.Store.Sessions)
            {
                session.User = restarted.Store.Users.Single(u => u.UserId == session.User.UserId);
                restarted.Store.Sessions.Add(session);
            }
            return restarted;
        }

        private static string WaitWithout(HostSession host, string text)
        {
            // Type("") redraws the screen. The loop ends as soon as the text is gone or after 20
            // seconds, and the caller asserts on the returned screen, so a timeout fails the test.
            for (var end = DateTime.Now.AddSeconds(20); host.Screen.Contains(text) && DateTime.Now < end;)
                host.Type("");
            return host.Screen;
        }

        /// <summary>
        /// The file is read and parsed again on every call, so each check sees the latest write
        /// under the session's home.
        /// </summary>
        private static JObject Preferences(string home) => JObject.Parse(File.ReadAllText(Path.Combine(home, ".local", "share", "preferences.json")));
    }
}
