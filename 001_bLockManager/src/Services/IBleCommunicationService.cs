/*
 * Declares the Bluetooth LE operations for talking to locks: scanning into an observable lock
 * collection, connecting to a device, discovering its services and characteristics, and sending or
 * exchanging commands, with a busy flag and disconnect handlers for callers to coordinate.
 */
using GALNEREL.BelviDor.Communication;
using Plugin.BluetoothLE;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using bLockManager.Data;
using System;

namespace bLockManager.Services
{
  public interface IBleCommunicationService
  {
    ObservableCollection<bLockManager.Data.BleGalnerelLock> Locks { get; }

    bool PowerOff { get; }

    void StartScanDevices();

    void StartScanHandles();

    void StopScan();

    void RefreshLocks();

    IDevice GetDevice();

    Task<int> ReadRssi();

    /// <summary>
    /// Both connect methods take the device to use and report success as a boolean.
    /// </summary>
    Task<bool> connectToDeviceWithoutReconnect(IDevice dev);

    Task<bool> connectToDeviceWithService(IDevice dev);

    bool Disconnect();

    Task<bool> DiscoverCharacteristics();

    Task<bool> DiscoverServices();

    Task<ILockCommandResponse> SendCommandAsync(IReadOnlyLockCommandPacket commandPacket);

    Task<bool> WriteTiming(int time);

    Task<bool> ExchangeCommandAsync(byte command, byte commandFlag, IEnumerable<byte> data);

    /// <summary>
    /// Callers can check the busy flag and clear it with ResetBusy.
    /// </summary>
    bool IsDeviceBusy();

    void ResetBusy();
    void AddDisconnectHandler(EventHandler eventHandler);
    void RemoveDisconnectHandler(EventHandler eventHandler);
  }
}
