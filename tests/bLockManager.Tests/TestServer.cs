extern alias server;

using System;
using System.Threading.Tasks;

namespace bLockManager.Tests
{
    /// <summary>
    /// The server stand-in started in-process on a free port, with an invitation file for it that
    /// the host imports at start.
    /// </summary>
    public sealed class TestServer : IAsyncDisposable
    {
        public server::DraneTraServer.Server Server { get; private set; }
        public string Invitation { get; private set; }

        public static async Task<TestServer> StartAsync()
        {
            var started = await server::DraneTraServer.Server.StartAsync();
            return new TestServer { Server = started, Invitation = HostSession.WriteInvitation("Demo Organisation", started.BaseUrl) };
        }

        /// <summary>
        /// Starts the app with the invitation and signs in.
        /// </summary>
        public HostSession SignIn(string user = "admin", string password = "admin123", string home = null, string bleLocks = null, bool tablet = false)
        {
            var host = new HostSession(Invitation, home, bleLocks, tablet);
            host.Type("Ok");
            host.Enter("Organisation", "Demo Organisation");
            host.Enter("User name", user);
            host.Enter("Password", password);
            host.Tap("[Login]");
            return host;
        }

        public async ValueTask DisposeAsync() => await Server.DisposeAsync();
    }
}
