// Stands in for Plugin.BluetoothLE (not served by the registry): only the adapter, device and GATT
// members that the app's BleCommunicationService and view models call, written from those callers.
// The adapter finds the simulated GALNEREL locks of SimulatedLock.cs, listed in the file named by BLE_LOCKS.
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using GALNEREL.BelviDor.Services;

namespace Plugin.BluetoothLE
{
    public enum AdapterStatus { Unknown, PoweredOff, PoweredOn }

    public enum BleScanType { LowLatency }

    public enum ConnectionStatus { Disconnected, Connecting, Connected }

    public class ScanConfig
    {
        public BleScanType ScanType { get; set; }
    }

    public class ConnectionConfig
    {
        /// <summary>Kept for the caller; a simulated lock never reconnects by itself.</summary>
        public bool AutoConnect { get; set; } = true;
    }

    public class BleException : Exception
    {
        public BleException(string message) : base(message) { }
    }

    public class CharacteristicGattResult
    {
        public CharacteristicGattResult(byte[] data) { Data = data; }

        public byte[] Data { get; }
    }

    public interface IAdapter
    {
        bool IsScanning { get; }
        IObservable<AdapterStatus> WhenStatusChanged();
        /// <summary>Advertisements of every lock about every second until StopScan (which completes it) or disposal.</summary>
        IObservable<IScanResult> ScanExtra(ScanConfig config = null, bool restart = false);
        void StopScan();
    }

    public interface IScanResult
    {
        IDevice Device { get; }
        int Rssi { get; }
        IAdvertisementData AdvertisementData { get; }
    }

    public interface IAdvertisementData
    {
        byte[] ManufacturerData { get; }
    }

    public interface IDevice
    {
        string Name { get; }
        ConnectionStatus Status { get; }
        void Connect(ConnectionConfig config = null);
        void CancelConnection();
        /// <summary>The device each time the link comes up, and at once if it is up.</summary>
        IObservable<IDevice> WhenConnected();
        IObservable<BleException> WhenConnectionFailed();
        /// <summary>Each change of Status from now on (no replay of the current one).</summary>
        IObservable<ConnectionStatus> WhenStatusChanged();
        IObservable<int> ReadRssi();
        IObservable<IGattService> DiscoverServices();
    }

    public interface IGattService
    {
        IObservable<IGattCharacteristic> GetKnownCharacteristics(params Guid[] characteristicIds);
    }

    public interface IGattCharacteristic
    {
        IObservable<CharacteristicGattResult> Read();
        IObservable<CharacteristicGattResult> Write(byte[] value);
    }

    public static class CrossBleAdapter
    {
        static readonly Lazy<IAdapter> current = new Lazy<IAdapter>(
            () => new SimulatedAdapter(SimulatedLock.LoadAll(Environment.GetEnvironmentVariable("BLE_LOCKS"))));

        /// <summary>The adapter; its locks are read from the BLE_LOCKS file on first use (none without it).</summary>
        public static IAdapter Current => current.Value;

        internal static ICryptoService CryptoService { get; private set; }

        /// <summary>The platform's start hands in the app's crypto service; without it encrypted commands are refused.</summary>
        public static void Init(ICryptoService cryptoService) => CryptoService = cryptoService;
    }

    class SimulatedAdapter : IAdapter
    {
        readonly IReadOnlyList<SimulatedLock> locks;
        readonly List<Scan> scans = new List<Scan>();

        public SimulatedAdapter(IReadOnlyList<SimulatedLock> locks) { this.locks = locks; }

        public bool IsScanning { get { lock (scans) return scans.Count > 0; } }

        public IObservable<AdapterStatus> WhenStatusChanged() => new BehaviorSubject<AdapterStatus>(AdapterStatus.PoweredOn);

        public IObservable<IScanResult> ScanExtra(ScanConfig config = null, bool restart = false)
        {
            return Observable.Create<IScanResult>(observer =>
            {
                if (restart)
                {
                    StopScan();
                }
                var scan = new Scan(this, observer);
                lock (scans) scans.Add(scan);
                scan.Start();
                return scan;
            });
        }

        public void StopScan()
        {
            Scan[] running;
            lock (scans) running = scans.ToArray();
            foreach (var scan in running)
            {
                scan.Stop(true);
            }
        }

        class Scan : IDisposable
        {
            readonly SimulatedAdapter adapter;
            readonly IObserver<IScanResult> observer;
            Timer timer;
            bool stopped;

            public Scan(SimulatedAdapter adapter, IObserver<IScanResult> observer)
            {
                this.adapter = adapter;
                this.observer = observer;
            }

            public void Start() => timer = new Timer(_ => Advertise(), null, 0, 1000);

            void Advertise()
            {
                lock (this)
                {
                    foreach (var device in adapter.locks)
                    {
                        if (stopped) return;
                        observer.OnNext(new ScanResult(device));
                    }
                }
            }

            public void Stop(bool complete)
            {
                lock (adapter.scans) adapter.scans.Remove(this);
                lock (this)
                {
                    if (stopped) return;
                    stopped = true;
                    timer?.Dispose();
                    if (complete) observer.OnCompleted();
                }
            }

            public void Dispose() => Stop(false);
        }
    }

    class ScanResult : IScanResult, IAdvertisementData
    {
        public ScanResult(SimulatedLock device)
        {
            Device = device;
            Rssi = device.Rssi;
            ManufacturerData = (byte[])device.ManufacturerData.Clone();
        }

        public IDevice Device { get; }
        public int Rssi { get; }
        public IAdvertisementData AdvertisementData => this;
        public byte[] ManufacturerData { get; }
    }
}
