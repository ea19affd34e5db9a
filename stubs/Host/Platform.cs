// Stand-in for the phone or tablet platform (no Xamarin platform backend runs here): the main thread
// with its queue and timers, the Xamarin.Forms platform services, the device id, and the start of the app.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using bLockManager.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace bLockManager.Host
{
    /// <summary>
    /// The app's main thread: everything the app does runs here, one action at a time, as on a
    /// phone. Async continuations come back here through its synchronisation context.
    /// </summary>
    public class MainThread : SynchronizationContext
    {
        private readonly BlockingCollection<(Action Action, bool Quiet)> queue = new BlockingCollection<(Action, bool)>();
        private readonly Thread thread;
        private long lastWork = Environment.TickCount64;
        private bool quiet;

        public MainThread()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state), IsCurrent && quiet);

        /// <summary>
        /// Quiet work (an animation frame's, and what it posts) is not waited for by WaitIdle.
        /// </summary>
        public void Post(Action action, bool quiet) => queue.Add((action, quiet));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        /// <summary>
        /// Runs the action on the main thread and waits for it.
        /// </summary>
        public void Invoke(Action action)
        {
            if (IsCurrent)
            {
                action();
                return;
            }
            var done = new TaskCompletionSource<bool>();
            queue.Add((() =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            }, false));
            done.Task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Waits until the app has had nothing to do for quietMs (at most maxMs), so a screen
        /// printed after an input shows its results.
        /// </summary>
        public void WaitIdle(int quietMs, int maxMs, Func<bool> stop)
        {
            var end = Environment.TickCount64 + maxMs;
            while (Environment.TickCount64 < end && !stop())
            {
                if (queue.All(w => w.Quiet) && Environment.TickCount64 - Interlocked.Read(ref lastWork) > quietMs)
                    return;
                Thread.Sleep(20);
            }
        }

        private void Run()
        {
            SetSynchronizationContext(this);
            foreach (var (action, quietWork) in queue.GetConsumingEnumerable())
            {
                quiet = quietWork;
                if (!quiet)
                    Interlocked.Exchange(ref lastWork, Environment.TickCount64);
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"[app] {e.GetType().Name}: {e.Message}");
                }
                if (!quiet)
                    Interlocked.Exchange(ref lastWork, Environment.TickCount64);
            }
        }
    }

    /// <summary>
    /// What Xamarin.Forms asks of the platform: the main thread, timers and named sizes.
    /// </summary>
    public class PlatformServices : IPlatformServices
    {
        private readonly MainThread main;

        public PlatformServices(MainThread main)
        {
            this.main = main;
        }

        public bool IsInvokeRequired => !main.IsCurrent;
        // DEVICE_PLATFORM=iOS makes the device an iOS one; Android otherwise.
        public string RuntimePlatform { get; } = Environment.GetEnvironmentVariable("DEVICE_PLATFORM") == Device.iOS ? Device.iOS : Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => main.Post(_ => action(), null);
        public Ticker CreateTicker() => new HostTicker(main);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(input)));
        public string GetMD5Hash(string input) => GetHash(input);
        public Color GetNamedColor(string name) => Color.Default;
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch { NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Large => 20, NamedSize.Title => 24, _ => 14 };
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(null);
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => Xamarin.Essentials.Platform.HandOff($"browser: {uri}");
        public void QuitApplication() => Environment.Exit(0);

        /// <summary>
        /// The callback runs on the main thread every interval until it returns false. One under a
        /// frame (an animation's 1/60 ms) runs once a frame, as quiet work.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var frame = interval < TimeSpan.FromMilliseconds(16);
            var period = frame ? TimeSpan.FromMilliseconds(16) : interval;
            Timer timer = null;
            timer = new Timer(_ => main.Post(() =>
            {
                if (!callback())
                    timer.Dispose();
            }, frame), null, period, period);
        }

        private class HostTicker : Ticker
        {
            private readonly MainThread main;
            private Timer timer;

            public HostTicker(MainThread main)
            {
                this.main = main;
            }

            protected override void EnableTimer() => timer = new Timer(_ => main.Post(__ => SendSignals(), null), null, 16, 16);
            protected override void DisableTimer() => timer?.Dispose();
        }
    }

    /// <summary>
    /// The phone's device id: 6 random bytes made once and kept in the user's local application
    /// data.
    /// </summary>
    public class DeviceId : IDeviceId
    {
        public string GetIdentifier()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "device-id");
            if (!File.Exists(path))
                File.WriteAllText(path, Convert.ToHexString(RandomNumberGenerator.GetBytes(6)));
            return File.ReadAllText(path).Trim();
        }
    }

    public class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    public static class Platform
    {
        /// <summary>
        /// Does the platform's part, then creates the app on the main thread, as a phone starts
        /// it; an invitation file named on the command line is handed to the app as when a user
        /// opens one with it.
        /// </summary>
        public static App Start(MainThread main, string invitationFile)
        {
            // A phone gives every app its documents folder; .NET finds it as ~/Documents here.
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Documents"));
            Device.PlatformServices = new PlatformServices(main);
            // DEVICE_IDIOM=Tablet starts the app as a tablet does; a phone otherwise.
            Device.SetIdiom(Environment.GetEnvironmentVariable("DEVICE_IDIOM") == "Tablet" ? TargetIdiom.Tablet : TargetIdiom.Phone);
            DependencyService.Register<IDeviceId, DeviceId>();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Plugin.BluetoothLE.CrossBleAdapter.Init(new CryptoService());

            App app = null;
            main.Invoke(() =>
            {
                app = new App();
                if (!string.IsNullOrEmpty(invitationFile))
                    Import(app, invitationFile);
            });
            return app;
        }

        /// <summary>
        /// Hands an invitation file to the app as the device's platform does.
        /// </summary>
        public static void Import(App app, string file)
        {
            if (Device.RuntimePlatform == Device.iOS)
                app.ImportServersIos(Path.GetFullPath(file));
            else
                app.ImportServersAndroid(Path.GetFullPath(file));
        }
    }
}
