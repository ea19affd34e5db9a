/*
 * Wraps a Bluetooth LE adapter to find lock devices, connect to one, and exchange command packets
 * with it through GATT characteristics. Scanning passes each advertisement on the main thread to
 * DeviceDiscovered or DeviceDiscoveredHandle, which parse the manufacturer data into lock entries
 * in the bound Locks collection. A session runs in this order: connect with
 * connectToDeviceWithoutReconnect followed by DiscoverServices and DiscoverCharacteristics, or
 * with connectToDeviceWithService in one step; then ExchangeCommandAsync or SendCommandAsync.
 * Device, IsConnected and IsBusy are shared state: the connect methods set them, and the status
 * subscription made by AddDisconnectHandler clears them when the device drops.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.Reactive;
using bLockManager.Data;
using bLockManager.Interfaces;
using GALNEREL.BelviDor.Communication;
using GALNEREL.BelviDor.Defines;
using Plugin.BluetoothLE;
using Prism.Mvvm;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace bLockManager.Services
{
    public class BleCommunicationService : BindableBase, IBleCommunicationService
    {
        /// <summary>
        /// Taken from CrossBleAdapter.Current in the constructor and used by both scan methods and
        /// StopScan.
        /// </summary>
        public IAdapter BleAdapter;
        /// <summary>
        /// Device of the current session. The connect methods assign it before connecting, so it
        /// holds the new device even when the attempt fails. The status subscription from
        /// AddDisconnectHandler sets it to null on disconnect.
        /// </summary>
        public IDevice Device;
        private ISynchronizationService synchronizationService;

        /// <summary>
        /// Collection shown to the UI. DeviceDiscovered adds to it directly, while
        /// DeviceDiscoveredHandle rebuilds it from LocksData with known locks first.
        /// </summary>
        public ObservableCollection<BleGalnerelLock> Locks { get; set; } = new ObservableCollection<BleGalnerelLock>();
        /// <summary>
        /// Unsorted record of every entry seen by DeviceDiscoveredHandle, matched by serial number
        /// plus index; Locks is rebuilt from it.
        /// </summary>
        public List<BleGalnerelLock> LocksData { get; set; } = new List<BleGalnerelLock>();
        /// <summary>
        /// Set by DiscoverServices or connectToDeviceWithService and searched by
        /// DiscoverCharacteristics.
        /// </summary>
        public IGattService gattService;
        /// <summary>
        /// The status, command and response characteristics must all be present before
        /// ExchangeCommandAsync or SendCommandAsync sends anything; the timing characteristic is
        /// optional and only WriteTiming uses it.
        /// </summary>
        public IGattCharacteristic statusCharacteristic;
        public IGattCharacteristic commandCharacteristic;
        public IGattCharacteristic responseCharacteristic;
        public IGattCharacteristic timingCharacteristic;

        private Guid statusCharacteristicUuid = BleGattIdentifiers.statusCharacteristicGuid;
        private Guid commandCharacteristicUuid = BleGattIdentifiers.commandCharacteristicGuid;
        private Guid responseCharacteristicUuid = BleGattIdentifiers.responseCharacteristicGuid;
        /// <summary>
        /// DiscoverCharacteristics treats this characteristic as optional, so a device without it
        /// still connects.
        /// </summary>
        private Guid timingCharacteristicUuid = Guid.Parse("4B5453F4-0451-4000-B000-000000000000");

        /// <summary>
        /// Guard for a running command exchange. It is set at the start and cleared in the
        /// exchange's finally block, and is also cleared by the connect methods, Disconnect,
        /// ResetBusy and the disconnect subscription. A call made while it is set returns a busy
        /// result at once instead of waiting.
        /// </summary>
        public bool IsBusy;
        /// <summary>
        /// Set only after a connection attempt succeeds and cleared only by the disconnect status
        /// subscription. DiscoverServices, DiscoverCharacteristics and Disconnect do nothing while
        /// it is false.
        /// </summary>
        private bool IsConnected;
        private bool powerOff;

        public bool PowerOff
        {
            get { return powerOff; }
            // SetProperty from the Prism base class raises PropertyChanged only when the value
            // actually changes.
            set { SetProperty(ref powerOff, value); }
        }

        /// <summary>
        /// Raised with null EventArgs after Device, IsBusy and IsConnected have been cleared;
        /// handlers are added through AddDisconnectHandler.
        /// </summary>
        public event EventHandler DisconnectEvent;
        /// <summary>
        /// Subscription to the status changes of one device, kept so AddDisconnectHandler can
        /// dispose it before subscribing again.
        /// </summary>
        private IDisposable statusSubscription;

        /// <summary>
        /// Constructor
        /// </summary>
        public BleCommunicationService(ISynchronizationService synchronizationService)
        {
            BleAdapter = CrossBleAdapter.Current;
            // The adapter status is watched for the life of the service. Only PoweredOff and
            // PoweredOn change PowerOff; any other status leaves the last value in place.
            BleAdapter.WhenStatusChanged().Subscribe(status =>
            {
                if (status == AdapterStatus.PoweredOff)
                {
                    PowerOff = true;
                }

                if (status == AdapterStatus.PoweredOn)
                {
                    PowerOff = false;
                }
            });
            this.synchronizationService = synchronizationService ?? throw new ArgumentNullException(nameof(synchronizationService));
        }


        public void StartScanDevices()
        {
            // Scanning is not restarted while the adapter is already scanning, so a second call
            // does not add a second subscription. The subscription is not stored; StopScan ends
            // scanning through the adapter.
            if (BleAdapter != null && !BleAdapter.IsScanning)
            {
                var config = new ScanConfig() { ScanType = BleScanType.LowLatency };
                BleAdapter.ScanExtra(config, true)
                    .Subscribe(scanResult => {
                        // Handled on the main thread because DeviceDiscovered changes the bound
                        // Locks collection.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            DeviceDiscovered(scanResult);
                        });
                    });
            }
        }

        public void StartScanHandles()
        {
            // Same guard as StartScanDevices. Both branches subscribe in the same way and feed
            // DeviceDiscoveredHandle.
            if (BleAdapter != null && !BleAdapter.IsScanning)
            {
                var config = new ScanConfig() { ScanType = BleScanType.LowLatency };
                // Results are handled on the main thread because DeviceDiscoveredHandle changes the
                // bound Locks collection.
                if (Xamarin.Forms.Device.Idiom == TargetIdiom.Phone)
                {
                    BleAdapter.ScanExtra(config, true)
                        .Subscribe(scanResult => {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                DeviceDiscoveredHandle(scanResult);
                            });
                        });
                }
                else
                {
                    BleAdapter.ScanExtra(config, true)
                        .Subscribe(scanResult => {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                DeviceDiscoveredHandle(scanResult);
                            });
                        });
                }

            }
        }

        public void StopScan()
        {
            // Stops the adapter scan started by either scan method. Locks and LocksData keep their
            // entries until RefreshLocks is called.
            BleAdapter.StopScan();
        }

        public void RefreshLocks()
        {
            // Both lists are cleared. If only Locks were cleared, the next rebuild in
            // DeviceDiscoveredHandle would bring the old entries back from LocksData.
            Locks.Clear();
            LocksData.Clear();
        }

        /// <summary>
        /// When a new device was found, insert it
        /// </summary>
        public void DeviceDiscovered(IScanResult device)
        {
            // Only devices whose advertised name contains the marker text are handled; devices
            // without a name are skipped.
            if (device.Device.Name != null && device.Device.Name.Contains("GALNEREL"))
            {
                byte[] serialNumber = new byte[DataSizes.ChipIdSize];
                bool isPassiv = true;
                byte[] manData = device.AdvertisementData.ManufacturerData;
                // Manufacturer data under 10 bytes is ignored. By default the serial is read from
                // offset 2; 21-byte and 12-byte records take it from offset 4 instead. Only
                // 21-byte records carry the info byte at index 12, so every other length keeps
                // isPassiv true.
                if (manData != null && manData.Length >= 10)
                {
                    Array.Copy(manData, 2, serialNumber, 0, DataSizes.ChipIdSize);
                    if (manData.Length == 21)
                    {
                        Array.Copy(manData, 4, serialNumber, 0, DataSizes.ChipIdSize);
                        byte info = manData[12];
                        // Bit 1 (value 2) clear means passive: info 0x00 gives passive, info 0x02
                        // gives not passive.
                        isPassiv = ((info & 2) == 0);
                    }
                    if (manData.Length == 12)
                    {
                        Array.Copy(manData, 4, serialNumber, 0, DataSizes.ChipIdSize);
                    }
                    // The bytes are reversed and then written as uppercase hex with no separators.
                    // For example, bytes 01 AB become AB 01 and give "AB01". This string is the
                    // key used to match existing entries.
                    Array.Reverse(serialNumber);
                    string serialString = BitConverter.ToString(serialNumber).Replace("-", "");
                    // RSSI is mapped to a level from 0 to 5, where a higher level means a weaker
                    // signal. For example, -72 dBm gives (72-50)/10 = 2, and -40 gives -1, clamped
                    // to 0. Likewise -120 gives 7, clamped to 5. Integer division truncates toward
                    // zero, so -55 gives 0.
                    int signalStrength = (-device.Rssi - 50) / 10;
                    if (signalStrength < 0)
                    {
                        signalStrength = 0;
                    }

                    if (signalStrength > 5)
                    {
                        signalStrength = 5;
                    }

                    BleGalnerelLock lockNew = new BleGalnerelLock();
                    lockNew.SerialNumber = serialString;
                    lockNew.IsPassiv = isPassiv;
                    lockNew.BleDevice = device.Device;
                    lockNew.RssiLevel = signalStrength;

                    bool isNew = true;
                    // Matching is by serial only. A match is updated in place (RSSI level and
                    // passive flag) rather than replaced, so the objects bound to the UI stay the
                    // same; BleDevice is not updated.
                    foreach (BleGalnerelLock existingLock in Locks)
                    {
                        if (existingLock.SerialNumber.Equals(lockNew.SerialNumber))
                        {
                            isNew = false;
                            existingLock.RssiLevel = lockNew.RssiLevel;
                            existingLock.IsPassiv = lockNew.IsPassiv;
                        }
                    }
                    if (isNew)
                    {
                        Locks.Add(lockNew);
                    }
                }
            }
        }

        /// <summary>
        /// When a new device was found, insert it
        /// </summary>
        public void DeviceDiscoveredHandle(IScanResult device)
        {
            if (device.Device.Name != null && device.Device.Name.Contains("GALNEREL"))
            {
                byte[] serialNumber = new byte[DataSizes.ChipIdSize];
                bool isPassiv = true;
                // Stays 1 unless a 21-byte record supplies a count in its info byte.
                int locksCount = 1;
                byte[] manData = device.AdvertisementData.ManufacturerData;
                if (manData != null && manData.Length >= 10)
                {
                    Array.Copy(manData, 2, serialNumber, 0, DataSizes.ChipIdSize);
                    if (manData.Length == 21)
                    {
                        Array.Copy(manData, 4, serialNumber, 0, DataSizes.ChipIdSize);
                        byte info = manData[12];
                        // The high nibble plus one gives the count. For example, info 0x32 gives
                        // 3+1 = 4 entries with indexes 0 to 3; its bit 1 is set, so isPassiv is
                        // false.
                        locksCount = (info >> 4) + 1;
                        isPassiv = ((info & 2) == 0);
                    }

                    if (manData.Length == 12)
                    {
                        Array.Copy(manData, 4, serialNumber, 0, DataSizes.ChipIdSize);
                    }

                    Array.Reverse(serialNumber);
                    string serialString = BitConverter.ToString(serialNumber).Replace("-", "");
                    int signalStrength = (-device.Rssi - 50) / 10;
                    if (signalStrength < 0)
                    {
                        signalStrength = 0;
                    }

                    if (signalStrength > 5)
                    {
                        signalStrength = 5;
                    }

                    // Each entry of the same advertisement shares the serial, RSSI level, passive
                    // flag and device, and differs only by Index.
                    for (int i = 0; i < locksCount; i++)
                    {

                        BleGalnerelLock lockNew = new BleGalnerelLock();
                        lockNew.Index = i;
                        string description = "";
                        string lockName = "";
                        try
                        {
                            // The lookup returns the description and can fill fields on lockNew,
                            // from which Name is read back. An exception leaves both description
                            // and name empty, and discovery carries on.
                            description = synchronizationService.GetDescriptionFromLockLocked(serialString, lockNew);
                            lockName = lockNew.Name;
                        }
                        catch
                        {
                        }
                        // Name is assigned from lockName, so an empty name replaces whatever the
                        // lookup set if it threw.
                        lockNew.Name = lockName;
                        lockNew.SerialNumber = serialString;
                        lockNew.IsPassiv = isPassiv;
                        lockNew.Description = description;
                        lockNew.BleDevice = device.Device;
                        lockNew.RssiLevel = signalStrength;

                        bool isNew = true;
                        bool refreshList = false;
                        foreach (BleGalnerelLock existingLock in LocksData)
                        {
                            // An entry is identified by serial and index together, so the several
                            // locks behind one device stay separate.
                            if (existingLock.SerialNumber.Equals(lockNew.SerialNumber) && existingLock.Index == lockNew.Index)
                            {
                                // The former known state is captured before it is overwritten, so
                                // a change can be detected below.
                                bool knownFormer = existingLock.IsKnown;
                                isNew = false;
                                existingLock.RssiLevel = lockNew.RssiLevel;
                                existingLock.isKnown = lockNew.IsKnown;
                                // The name is cleared first, so a change is raised even when the
                                // new name is the same.
                                existingLock.Name = "";
                                existingLock.Name = lockNew.Name;
                                existingLock.IsPassiv = lockNew.IsPassiv;
                                // A change in IsKnown moves the entry between the known and
                                // unknown groups, so Locks must be re-sorted.
                                if (knownFormer != existingLock.IsKnown)
                                {
                                    refreshList = true;
                                }
                            }
                        }

                        if (refreshList)
                        {
                            // OrderBy is a stable sort, so each group keeps its LocksData order.
                            // For example, [A unknown, B known, C unknown] gives [B, A, C]. Locks
                            // is cleared and refilled rather than replaced, so bindings to the
                            // same collection object see the change.
                            ObservableCollection<BleGalnerelLock> sortedLocks = new ObservableCollection<BleGalnerelLock>(LocksData.OrderBy(e => e.IsKnown ? 0 : 1));
                            Locks.Clear();
                            foreach (BleGalnerelLock bleGalnerelLock in sortedLocks)
                            {
                                try
                                {
                                    Locks.Add(bleGalnerelLock);
                                }
                                catch (Exception)
                                {

                                }
                            }
                        }

                        if (isNew)
                        {
                            // A new entry is appended to LocksData and then gets the same rebuild,
                            // so it appears inside its group.
                            LocksData.Add(lockNew);
                            ObservableCollection<BleGalnerelLock> sortedLocks = new ObservableCollection<BleGalnerelLock>(LocksData.OrderBy(e => e.IsKnown ? 0 : 1));
                            Locks.Clear();
                            foreach (BleGalnerelLock bleGalnerelLock in sortedLocks)
                            {
                                try
                                {
                                    Locks.Add(bleGalnerelLock);
                                }
                                catch (Exception)
                                {

                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Gets the device
        /// </summary>
        /// <returns>IDevice</returns>
        public IDevice GetDevice()
        {
            // Returns null before any connect attempt and after the disconnect subscription has
            // cleared Device.
            return Device;
        }

        /// <summary>
        /// Returns the same 0 to 5 level as scanning, computed from a fresh RSSI read of the
        /// current device. Without a Device it returns 0 without reading.
        /// </summary>
        public async Task<int> ReadRssi()
        {
            if (Device != null)
            {
                int rssi = await Device.ReadRssi();
                int signalLevel = (-rssi - 50) / 10;
                if (signalLevel < 0)
                {
                    signalLevel = 0;
                }
                if (signalLevel > 5)
                {
                    signalLevel = 5;
                }
                return signalLevel;
            }

            return 0;
        }

        /// <summary>
        /// Connects to the device and completes when the connection is established
        /// </summary>
        /// <param name="device">Device which we want to connect</param>
        /// <param name="config">Connection configuration</param>
        /// <returns>The connected device</returns>
        public IObservable<IDevice> ConnectWaitDevice(IDevice device, ConnectionConfig config = null)
        {
            // The returned observable connects when it is subscribed;
            // connectToDeviceWithoutReconnect and connectToDeviceWithService subscribe to it by
            // awaiting it.
            return Observable.Create<IDevice>(observer =>
            {
                // Take(1) means only the first connected notification is passed on as the result.
                var connectedSubscription = device.WhenConnected()
                    .Take(1)
                    .Subscribe(_ => observer.Respond(device));

                // A connection failure is forwarded as an error, which makes an awaiting caller
                // throw; both connect methods turn that into false.
                var connectionFailedSubscription = device.WhenConnectionFailed().Subscribe(observer.OnError);

                // Connect is issued only from the Disconnected state. In any other state the
                // observable just waits for the connected notification.
                if (device.Status == ConnectionStatus.Disconnected)
                    device.Connect(config);

                // Runs when the subscription ends. It disposes both inner subscriptions and
                // cancels any connection not yet established, so a failed or abandoned attempt
                // does not stay pending.
                return () =>
                {
                    connectedSubscription.Dispose();
                    connectionFailedSubscription.Dispose();

                    if (device.Status != ConnectionStatus.Connected)
                        device.CancelConnection();
                };
            });
        }

        /// <summary>
        /// Connects to device without reconnecting
        /// </summary>
        /// <param name="dev">Device which we want to connect</param>
        /// <returns>Success of the connection</returns>
        public async Task<bool> connectToDeviceWithoutReconnect(IDevice dev)
        {
            // Assigned before the attempt, so Device refers to this device even when the
            // connection fails.
            Device = dev;

            try
            {
                ConnectionConfig config = new ConnectionConfig();
                // With AutoConnect off, the connection attempt is made once; the method names this
                // as connecting without reconnect.
                config.AutoConnect = false;

                await ConnectWaitDevice(Device, config);

                IsConnected = true;

                // Clearing IsBusy here keeps a flag left over from an earlier session from
                // blocking the new one.
                IsBusy = false;

                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Reads all available services from bluetooth device
        /// </summary>
        /// <returns>Success of the discovery</returns>
        public async Task<bool> DiscoverServices()
        {
            // Requires a successful connect first; any exception from discovery is turned into
            // false.
            if (Device != null && IsConnected)
            {
                try
                {
                    // DiscoverCharacteristics searches this stored service for the
                    // characteristics.
                    gattService = await Device.DiscoverServices();

                    return true;
                }
                catch (Exception)
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Discovers characteristics in the discovered services
        /// </summary>
        /// <returns>Success of the discovery</returns>
        public async Task<bool> DiscoverCharacteristics()
        {
            if (Device != null && IsConnected && gattService != null)
            {
                try
                {
                    // These three lookups are required. If any of them throws, the method returns
                    // false, but characteristics already found stay assigned.
                    statusCharacteristic = await gattService.GetKnownCharacteristics(statusCharacteristicUuid);
                    commandCharacteristic = await gattService.GetKnownCharacteristics(commandCharacteristicUuid);
                    responseCharacteristic = await gattService.GetKnownCharacteristics(responseCharacteristicUuid);
                    try
                    {
                        // The timing lookup gets one second. A timeout or any other failure sets
                        // it to null, and WriteTiming then returns false.
                        timingCharacteristic = await gattService.GetKnownCharacteristics(timingCharacteristicUuid)
                            .Timeout(TimeSpan.FromMilliseconds(1000));
                    }
                    catch
                    {
                        timingCharacteristic = null;
                    }

                    return true;
                }
                catch (Exception)
                {
                }
            }

            return false;
        }

        /// <summary>
        /// Writes timing to Lock
        /// </summary>
        /// <returns>Success of writing timing</returns>
        public async Task<bool> WriteTiming(int time)
        {
            // Requires the optional timing characteristic found by DiscoverCharacteristics.
            if (timingCharacteristic != null)
            {
                byte[] timingbytes = new byte[1];
                // Only the low 8 bits are sent: 300 becomes 300 & 0xff = 44.
                timingbytes[0] = (byte)(time & 0xff);

                // Up to three write attempts are made, and the first success returns true.
                // Exceptions are swallowed, so three failures give false.
                for (int i = 0; i < 3; i++)
                {
                    try
                    {
                        await timingCharacteristic.Write(timingbytes);
                        return true;
                    }
                    catch (Exception)
                    {
                    }
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Disconnects the active connected device
        /// </summary>
        public bool Disconnect()
        {
            // Returns false without a connected device or when CancelConnection throws. Device and
            // IsConnected are not cleared here; the status subscription from AddDisconnectHandler
            // clears them once the device reports Disconnected.
            if (Device != null && IsConnected)
            {
                try
                {
                    Device.CancelConnection();
                    IsBusy = false;
                    return true;
                }
                catch (Exception)
                {
                }
            }

            return false;
        }

        /// <summary>
        /// Connects to the device and reads all services
        /// </summary>
        /// <param name="dev">Device which we want to connect</param>
        /// <returns>Success of the connect / discover</returns>
        public async Task<bool> connectToDeviceWithService(IDevice dev)
        {
            // One-step connect with the default configuration (null), which does not set
            // AutoConnect as connectToDeviceWithoutReconnect does. Any failure in connecting or
            // discovery gives false. If connecting succeeds but discovery throws, IsConnected
            // stays true.
            Device = dev;

            try
            {
                await ConnectWaitDevice(dev, null);
                IsConnected = true;
                // This path does not look up the timing characteristic.
                gattService = await dev.DiscoverServices();
                statusCharacteristic = await gattService.GetKnownCharacteristics(statusCharacteristicUuid);
                commandCharacteristic = await gattService.GetKnownCharacteristics(commandCharacteristicUuid);
                responseCharacteristic = await gattService.GetKnownCharacteristics(responseCharacteristicUuid);

                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Exchanges bytes with lock
        /// </summary>
        /// <param name="command">Command for lock</param>
        /// <param name="commandFlag">Flag for lock</param>
        /// <param name="data">Data for lock</param>
        /// <returns>Success of the exchange</returns>
        public async Task<bool> ExchangeCommandAsync(byte command, byte commandFlag, IEnumerable<byte> data)
        {
            // All three characteristics are needed; without them, or while another exchange holds
            // IsBusy, the method returns false before touching the device.
            if (statusCharacteristic == null || commandCharacteristic == null || responseCharacteristic == null)
            {
                return false;
            }

            if (IsBusy)
            {
                return false;
            }

            try
            {
                // Set inside try, so the finally block clears it on every return and on
                // exceptions.
                IsBusy = true;

                byte[] status;
                LockStatuses lockStatus;
                while (true)
                {
                    // Check if Lock is ready
                    status = (await statusCharacteristic.Read()).Data;
                    // Status must be exactly two bytes here: byte 0 is the response counter and
                    // byte 1 the LockStatuses flags. SendCommandAsync accepts longer values.
                    if (status == null || status.Length != 2)
                    {
                        return false;
                    }

                    lockStatus = (LockStatuses)status[1];
                    // A servicing lock aborts the exchange at once, while a busy lock is polled
                    // every 100 ms with no time limit.
                    if (lockStatus.HasFlag(LockStatuses.IsServicing))
                    {
                        return false;
                    }

                    if (!lockStatus.HasFlag(LockStatuses.IsBusy))
                    {
                        break;
                    }

                    await Task.Delay(100);
                }

                // oldRes was just read from status[0], so the condition holds and res is the
                // counter plus one, cast to a byte. For example, 7 gives 8 and 255 wraps to 0. The
                // lock is expected to move its counter to res once it has handled this command.
                var oldRes = status[0];
                var res = (byte)(oldRes == status[0] ? oldRes + 1 : 0);
                var timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                // The length counts the 14-byte header plus the data and is sent in two bytes, so
                // values above 65535 are rejected. For example, 6 data bytes give 20, sent as
                // 0x14, 0x00.
                var length = 14 + (data != null ? data.Count() : 0);
                if (length > 65535)
                {
                    return false;
                }

                // The header holds the length (low byte first), a zero byte, the expected counter,
                // the Unix time in milliseconds as 8 little-endian bytes, then the flag and the
                // command; the data follows.
                List<byte> bytes = new List<byte>
                {
                    (byte)(length & 0xff),
                    (byte)((length >> 8) & 0xff),
                    0,
                    res,
                    (byte)((timestamp) & 0xff),
                    (byte)((timestamp >> 8) & 0xff),
                    (byte)((timestamp >> 16) & 0xff),
                    (byte)((timestamp >> 24) & 0xff),
                    (byte)((timestamp >> 32) & 0xff),
                    (byte)((timestamp >> 40) & 0xff),
                    (byte)((timestamp >> 48) & 0xff),
                    (byte)((timestamp >> 56) & 0xff),
                    commandFlag,
                    command
                };

                if (data != null)
                {
                    bytes.AddRange(data);
                }

                await commandCharacteristic.Write(bytes.ToArray());

                List<byte> receivedData = new List<byte>();

                // Polling waits while the lock is busy or the counter is unchanged. A counter
                // other than res fails, as does the Failed flag. A clear DataReady ends the
                // exchange with success; a set DataReady reads one response chunk and polls again.
                while (true)
                {
                    status = (await statusCharacteristic.Read()).Data;
                    if (status == null || status.Length != 2)
                    {
                        return false;
                    }

                    lockStatus = (LockStatuses)status[1];
                    if (lockStatus.HasFlag(LockStatuses.IsServicing))
                    {
                        return false;
                    }

                    if (lockStatus.HasFlag(LockStatuses.IsBusy))
                    {
                        await Task.Delay(100);
                        continue;
                    }

                    if (status[0] == oldRes)
                    {
                        await Task.Delay(100);
                        continue;
                    }

                    if (status[0] != res)
                    {
                        return false;
                    }

                    if (lockStatus.HasFlag(LockStatuses.Failed))
                    {
                        return false;
                    }
                    if (!lockStatus.HasFlag(LockStatuses.DataReady))
                    {
                        return true;
                    }

                    var response = await responseCharacteristic.Read();
                    if (response == null)
                    {
                        return false;
                    }

                    receivedData.AddRange(response.Data);
                }
            }
            finally
            {
                // Exceptions from reads and writes are not caught here and reach the caller,
                // unlike in SendCommandAsync.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Sending command packet to lock
        /// </summary>
        /// <param name="commandPacket">Packet which we want to send</param>
        /// <returns>Response from lock if it was successfull</returns>
        public async Task<ILockCommandResponse> SendCommandAsync(IReadOnlyLockCommandPacket commandPacket)
        {
            // Follows the same protocol as ExchangeCommandAsync but reports each outcome as a
            // LockCommandError in the response object instead of a bare false.
            if (statusCharacteristic == null || commandCharacteristic == null || responseCharacteristic == null)
            {
                return new LockCommandResponse(false, null, LockCommandError.BLEServiceNotAvailable, null);
            }

            if (IsBusy)
            {
                return new LockCommandResponse(false, null, LockCommandError.BLEIsBusy, null);
            }

            try
            {
                IsBusy = true;

                byte[] status;
                LockStatuses lockStatus;
                while (true)
                {
                    // Check if Lock is ready
                    status = (await statusCharacteristic.Read()).Data;
                    // Accepts two or more bytes and uses only the first two.
                    if (status == null || status.Length < 2)
                    {
                        return new LockCommandResponse(false, null, LockCommandError.BLEStatusClosed, null);
                    }

                    lockStatus = (LockStatuses)status[1];
                    if (lockStatus.HasFlag(LockStatuses.IsServicing))
                    {
                        return new LockCommandResponse(false, null, LockCommandError.BLEIsServicing, null);
                    }

                    if (!lockStatus.HasFlag(LockStatuses.IsBusy))
                    {
                        break;
                    }

                    await Task.Delay(100);
                }

                var oldRes = status[0];
                var res = (byte)(oldRes == status[0] ? oldRes + 1 : 0);
                var timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                var length = 14;
                if (commandPacket.Data != null)
                {
                    var dataLength = commandPacket.Data.Count();
                    // The limit is 65535 minus the 14-byte header. For example, 65521 data bytes
                    // give a length of exactly 65535, and one byte more is rejected.
                    if (dataLength > 65535 - length)
                    {
                        return new LockCommandResponse(false, null, LockCommandError.BLEUnknownError, new ArgumentException("To much data to send.", nameof(commandPacket.Data)));
                    }

                    length += dataLength;
                }

                List<byte> bytes = new List<byte>
                {
                    (byte)(length & 0xff),  // Size of package
                    (byte)((length >> 8) & 0xff),
                    0,
                    res,
                    (byte)((timestamp) & 0xff),  // Timestamp
                    (byte)((timestamp >> 8) & 0xff),
                    (byte)((timestamp >> 16) & 0xff),
                    (byte)((timestamp >> 24) & 0xff),
                    (byte)((timestamp >> 32) & 0xff),
                    (byte)((timestamp >> 40) & 0xff),
                    (byte)((timestamp >> 48) & 0xff),
                    (byte)((timestamp >> 56) & 0xff),
                    commandPacket.Flags,
                    commandPacket.Command
                };

                if (commandPacket.Data != null)
                {
                    bytes.AddRange(commandPacket.Data);
                }

                await commandCharacteristic.Write(bytes.ToArray());

                List<byte> receivedData = new List<byte>();

                while (true)
                {
                    status = (await statusCharacteristic.Read()).Data;
                    if (status == null || status.Length < 2)
                    {
                        return new LockCommandResponse(false, null, LockCommandError.BLEStatusClosed, null);
                    }

                    lockStatus = (LockStatuses)status[1];
                    if (lockStatus.HasFlag(LockStatuses.IsServicing))
                    {
                        return new LockCommandResponse(false, null, LockCommandError.BLEIsServicing, null);
                    }

                    if (lockStatus.HasFlag(LockStatuses.IsBusy))
                    {
                        await Task.Delay(100);
                        continue;
                    }

                    if (status[0] == oldRes)
                    {
                        await Task.Delay(100);
                        continue;
                    }

                    if (status[0] != res)
                    {
                        // The lock moved its counter, but not to the value expected for this
                        // command.
                        return new LockCommandResponse(false, null, LockCommandError.BLEWriteResponseCounterNotIncremented, null);
                    }

                    if (lockStatus.HasFlag(LockStatuses.Failed))
                    {
                        return new LockCommandResponse(false, null, LockCommandError.BLECommunicationError, null);
                    }
                    if (!lockStatus.HasFlag(LockStatuses.DataReady))
                    {
                        // The result is every response chunk, concatenated in read order; it is an
                        // empty list when the command produced no data.
                        return new LockCommandResponse(true, receivedData, LockCommandError.NoError, null);
                    }

                    var response = await responseCharacteristic.Read();
                    if (response == null)
                    {
                        return new LockCommandResponse(false, null, LockCommandError.BLEStatusClosed, null);
                    }
                    
                    receivedData.AddRange(response.Data);
                }
            }
            catch (Exception e)
            {
                // Any exception, from a read, a write or enumerating the packet data, becomes
                // BLEUnknownError with the exception attached; the finally block still clears
                // IsBusy.
                return new LockCommandResponse(false, null, LockCommandError.BLEUnknownError, e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Is device busy?
        /// </summary>
        /// <returns>Is busy</returns>
        public bool IsDeviceBusy()
        {
            return IsBusy;
        }

        /// <summary>
        /// Set IsBusy to false
        /// </summary>
        public void ResetBusy()
        {
            // Clears the guard directly, whatever its state; a running exchange still clears it
            // again in its own finally block.
            IsBusy = false;
        }

        /// <summary>
        /// Remove eventHandler from list of known eventHandlers
        /// </summary>
        /// <param name="eventHandler">EventHandler</param>
        public void RemoveDisconnectHandler(EventHandler eventHandler)
        {
            // Removing the last handler leaves statusSubscription active; the next
            // AddDisconnectHandler disposes it and subscribes again.
            DisconnectEvent -= eventHandler;
        }

        /// <summary>
        /// Add eventHandler to the list of known eventHandlers
        /// </summary>
        /// <param name="eventHandler">EventHandler</param>
        public void AddDisconnectHandler(EventHandler eventHandler)
        {
            // The status subscription is only made when no handler is registered yet, so later
            // handlers share the first subscription. It is bound to the Device current at that
            // moment, and Device must not be null; it replaces the one on an earlier device.
            if (DisconnectEvent == null || DisconnectEvent.GetInvocationList().Length == 0)
            {
                statusSubscription?.Dispose();
                statusSubscription = Device.WhenStatusChanged().Subscribe(status =>
                {
                    if (status == ConnectionStatus.Disconnected)
                    {
                        // State is cleared before the handlers run, so they see Device null and
                        // IsConnected false.
                        Device = null;
                        IsBusy = false;
                        IsConnected = false;
                        OnDisconnectHandler();
                    }
                });
            }
            DisconnectEvent += eventHandler;
        }

        /// <summary>
        /// Invoke disconnecthandlers
        /// </summary>
        protected virtual void OnDisconnectHandler()
        {
            // Does nothing when no handler is registered.
            DisconnectEvent?.Invoke(this, null);
        }
    }
}
