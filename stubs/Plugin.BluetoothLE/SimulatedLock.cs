// Simulated device behind the Plugin.BluetoothLE stand-in: a GALNEREL lock as the app's
// BleCommunicationService and view models talk to it, written from those callers and 002's packet code.
// Each lock is one entry of the JSON file named by BLE_LOCKS.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using GALNEREL.BelviDor.Communication;
using GALNEREL.BelviDor.Services;
using Newtonsoft.Json;

namespace Plugin.BluetoothLE
{
    class SimulatedLockConfig
    {
        public string Name { get; set; }
        public string SystemId { get; set; }
        public int Barrels { get; set; } = 1;
        public string InstallationKey { get; set; }
        public string OnlineKey { get; set; }
        public string OfflineKey { get; set; }
        public int Rssi { get; set; } = -60;
        public bool Passive { get; set; }
        public bool FailConfigure { get; set; }
        public int SessionSeconds { get; set; }
        public bool Servicing { get; set; }
    }

    class SimulatedLock : IDevice
    {
        // Status flag bits: the app's own Bluetooth status enum bLockManager.Services.LockStatuses
        // (not 002's LockStatuses). IsBusy (0x04) is never set here; IsServicing (0x08) is for a lock
        // with "servicing" in its entry, to which the app then sends no command.
        const byte DataReady = 0x01, Failed = 0x02, IsServicing = 0x08;
        static readonly Guid StatusId = Guid.Parse("4B5453F1-0451-4000-B000-000000000000");
        static readonly Guid CommandId = Guid.Parse("4B5453F2-0451-4000-B000-000000000000");
        static readonly Guid ResponseId = Guid.Parse("4B5453F3-0451-4000-B000-000000000000");
        static readonly Guid TimingId = Guid.Parse("4B5453F4-0451-4000-B000-000000000000");
        static readonly byte[] NoAnswer = new byte[0];

        readonly object gate = new object();
        readonly Subject<ConnectionStatus> statusChanged = new Subject<ConnectionStatus>();
        readonly SimulatedLockConfig config;
        readonly byte[] chipId, installationKey;
        byte[] onlineKey, offlineKey, offlineParameters, answer;
        byte counter, flags, openingSeconds = 8;
        int connection;
        DateTime openUntil;
        bool wasOpen;

        SimulatedLock(SimulatedLockConfig config)
        {
            this.config = config;
            // SystemId is the hex the app shows; the chip id is those bytes reversed.
            chipId = Enumerable.Reverse(Hex(config.SystemId, 8)).ToArray();
            installationKey = Hex(config.InstallationKey, 16);
            onlineKey = Hex(config.OnlineKey, 16);
            offlineKey = Hex(config.OfflineKey, 16);
            // The 21-byte record the app parses: chip id at 4, info byte at 12 (high nibble barrels - 1,
            // bit 1 active). Bytes 0-1 are 0xFFFF, the company id left for tests.
            ManufacturerData = new byte[21];
            ManufacturerData[0] = ManufacturerData[1] = 0xFF;
            chipId.CopyTo(ManufacturerData, 4);
            ManufacturerData[12] = (byte)(((config.Barrels - 1) & 0x0F) << 4 | (config.Passive ? 0 : 2));
        }

        public static IReadOnlyList<SimulatedLock> LoadAll(string path)
        {
            if (string.IsNullOrEmpty(path)) return new SimulatedLock[0];
            try
            {
                return JsonConvert.DeserializeObject<List<SimulatedLockConfig>>(File.ReadAllText(path))
                    .Select(c => new SimulatedLock(c)).ToList();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"BLE_LOCKS {path}: {e.Message} (no simulated locks)");
                return new SimulatedLock[0];
            }
        }

        public string Name => config.Name;
        public int Rssi => config.Rssi;
        public byte[] ManufacturerData { get; }
        public ConnectionStatus Status { get; private set; }

        // Also at once when the link is already up, so a caller waiting for it does not wait forever.
        public IObservable<IDevice> WhenConnected() => Observable.Defer(() => statusChanged.StartWith(Status))
            .Where(s => s == ConnectionStatus.Connected).Select(_ => (IDevice)this);
        public IObservable<BleException> WhenConnectionFailed() => Observable.Never<BleException>();
        public IObservable<ConnectionStatus> WhenStatusChanged() => statusChanged;
        public IObservable<int> ReadRssi() => Observable.Return(config.Rssi);
        public IObservable<IGattService> DiscoverServices() => Now<IGattService>(() => { RequireConnected(); return new Service(this); });

        public void Connect(ConnectionConfig config = null)
        {
            int attempt;
            lock (gate)
            {
                if (Status != ConnectionStatus.Disconnected) return;
                attempt = ++connection;
                SetStatus(ConnectionStatus.Connecting);
            }
            // The link comes up a moment later, on another thread, as a radio's would.
            Task.Delay(50).ContinueWith(_ => { lock (gate) if (connection == attempt) SetStatus(ConnectionStatus.Connected); });
            if (this.config.SessionSeconds > 0)
            {
                Task.Delay(50 + 1000 * this.config.SessionSeconds).ContinueWith(_ => { lock (gate) if (connection == attempt) Drop(); });
            }
        }

        public void CancelConnection()
        {
            lock (gate)
            {
                connection++;
                Drop();
            }
        }

        void Drop()
        {
            if (Status == ConnectionStatus.Disconnected) return;
            offlineParameters = null;
            SetStatus(ConnectionStatus.Disconnected);
        }

        void SetStatus(ConnectionStatus status)
        {
            Status = status;
            statusChanged.OnNext(status);
        }

        void RequireConnected()
        {
            if (Status != ConnectionStatus.Connected) throw new BleException("Device is not connected");
        }

        static IObservable<T> Now<T>(Func<T> value) => Observable.Defer(() => Observable.Return(value()));

        CharacteristicGattResult Read(Guid id)
        {
            lock (gate)
            {
                RequireConnected();
                if (id == StatusId) return new CharacteristicGattResult(new[] { counter, (byte)(flags | (config.Servicing ? IsServicing : 0)) });
                if (id == TimingId) return new CharacteristicGattResult(new[] { openingSeconds });
                if (id != ResponseId) return new CharacteristicGattResult(NoAnswer);
                var data = answer ?? NoAnswer;
                answer = null;
                flags &= unchecked((byte)~DataReady);
                return new CharacteristicGattResult(data);
            }
        }

        CharacteristicGattResult Write(Guid id, byte[] value)
        {
            lock (gate)
            {
                RequireConnected();
                if (id == TimingId && value.Length == 1) openingSeconds = value[0];
                else if (id == CommandId && value.Length >= 14) Handle(value);
                else throw new BleException("Write not accepted");
                return new CharacteristicGattResult(value);
            }
        }

        // Header: length LE16 (header + data), 0, counter, unix ms LE64, flags, command; then the data.
        void Handle(byte[] packet)
        {
            counter = packet[3];
            try
            {
                answer = (packet[0] | packet[1] << 8) == packet.Length ? Answer(packet[12], packet[13], packet.Skip(14).ToArray()) : null;
            }
            catch (Exception)
            {
                answer = null;
            }
            flags = answer == null ? Failed : answer.Length > 0 ? DataReady : (byte)0;
            if (answer?.Length == 0) answer = null;
        }

        // The answer data, empty when there is none, or null when the command is refused.
        byte[] Answer(byte commandFlags, byte command, byte[] data)
        {
            var crypto = CrossBleAdapter.CryptoService;
            if (commandFlags == 0 && command == (byte)LockCommand.GetState)
            {
                // canOpen (bit 1) as the app reads it: opening possible now, i.e. unlocked for the opening time.
                var open = DateTime.UtcNow < openUntil;
                var state = (open ? 0x03 : 0) | (wasOpen ? 0x04 : 0)
                    | (installationKey != null ? 0x10 : 0) | (onlineKey != null ? 0x40 : 0) | (offlineKey != null ? 0x80 : 0);
                return new[] { (byte)state }.Concat(chipId).ToArray();
            }
            if (commandFlags == 0 && command == (byte)LockCommand.SetOfflineParameters && data.Length == 8 + 4 + 6)
            {
                offlineParameters = data;
                return NoAnswer;
            }
            if (commandFlags == (byte)LockCommandFlags.InstallEncrypted && command == (byte)LockCommand.Configure)
            {
                // Data: online key 16, offline key 16, chip id 8, 8 zero bytes; AES-CBC, zero IV, installation key.
                if (crypto == null || config.FailConfigure || installationKey == null || data.Length != 48) return null;
                var plain = crypto.Decrypt(installationKey, new byte[16], data).ToArray();
                if (!plain.Skip(32).Take(8).SequenceEqual(chipId)) return null;
                onlineKey = plain.Take(16).ToArray();
                offlineKey = plain.Skip(16).Take(16).ToArray();
                return NoAnswer;
            }
            if (commandFlags == (byte)LockCommandFlags.OfflineEncrypted)
            {
                // The command byte is the first byte of the encrypted block, the data the rest.
                if (crypto == null || offlineKey == null || offlineParameters == null || (data.Length + 1) % 16 != 0) return null;
                var p = offlineParameters;
                var time = new UtcIso8601DateTimeService();
                if (!new LockCommandEncryptor(crypto).ComputeDerivedOfflineKey(offlineKey, p.Take(8), p.Skip(8).Take(4), p.Skip(12),
                    time.CurrentWeekNumber, time.CurrentYear, out var key)) return null;
                var plain = crypto.Decrypt(key, new byte[16], new[] { command }.Concat(data)).ToArray();
                // Unlock data: max usage count 4, chip id 8, signature 16, timestamp 8.
                if (plain[0] != (byte)LockCommand.Unlock || !plain.Skip(5).Take(8).SequenceEqual(chipId)) return null;
                openUntil = DateTime.UtcNow.AddSeconds(openingSeconds);
                wasOpen = true;
                return NoAnswer;
            }
            return null;
        }

        static byte[] Hex(string hex, int size)
        {
            if (string.IsNullOrEmpty(hex)) return null;
            if (hex.Length != 2 * size) throw new FormatException($"'{hex}' is not {size} hex bytes");
            return Enumerable.Range(0, size).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
        }

        class Service : IGattService
        {
            readonly SimulatedLock owner;

            public Service(SimulatedLock owner) { this.owner = owner; }

            public IObservable<IGattCharacteristic> GetKnownCharacteristics(params Guid[] characteristicIds)
            {
                var known = new[] { StatusId, CommandId, ResponseId, TimingId };
                return Now(() => { lock (owner.gate) owner.RequireConnected(); return characteristicIds.Where(known.Contains).ToArray(); })
                    .SelectMany(ids => ids.Select(id => (IGattCharacteristic)new Characteristic(owner, id)));
            }
        }

        class Characteristic : IGattCharacteristic
        {
            readonly SimulatedLock owner;
            readonly Guid id;

            public Characteristic(SimulatedLock owner, Guid id)
            {
                this.owner = owner;
                this.id = id;
            }

            public IObservable<CharacteristicGattResult> Read() => Now(() => owner.Read(id));
            public IObservable<CharacteristicGattResult> Write(byte[] value) => Now(() => owner.Write(id, value));
        }
    }
}
