using bLockManager.Models;
using DraneTra.ClientLibrary.API.v0.DTO.LockAccessLogs;
using DraneTra.ClientLibrary.API.v0.DTO.LockAccess;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using bLockManager.Data;
using System.ComponentModel;

namespace bLockManager.Interfaces
{
  /// <summary>
  /// Lifecycle of the server connection; OfflineModus is entered through SetOfflineModus rather
  /// than by losing the connection.
  /// </summary>
  public enum SynchronizationServiceState
  {
    Connected,
    Disconnecting,
    Disconnected,
    OfflineModus
  }

  public interface ISynchronizationService : INotifyPropertyChanged
  {
    SynchronizationServiceState State { get; }

    /// <summary>
    /// True wenn der letzte Poll erfolgreich war.
    /// </summary>
    bool LastPollSucceeded { get; }

    /// <summary>
    /// Mirrors State being OfflineModus, kept separate so views can bind to a plain flag.
    /// </summary>
    bool OfflineModus { get; }

    /// <summary>
    /// Indiciert das mindestens einmal die Zugriffsrechte synchronisiert wurden.
    /// </summary>
    bool SyncLost { get; }


    /// <summary>
    /// Text form of State for display.
    /// </summary>
    string ConnectionState { get; }

    /// <summary>
    /// Datum und Uhrzeit des letzten erfolgreichen Pollings.
    /// </summary>
    System.DateTime? LastSuccessfullPollTime { get; }

    /// <summary>
    /// Aktueller Benutzer.
    /// </summary>
    ICurrentUser currentUser { get; set; }

    /// <summary>
    /// Setters exist so a sync can swap in whole collections; bindings to the old instance will not
    /// see the new one.
    /// </summary>
    ObservableCollection<OfflineAccessLockDto> UserAccessRights { set; get; }
    ObservableCollection<LockBarrelData> UserLockBarrels { get; set; }

    /// <summary>
    /// Logs gathered through AddLog and held until they are sent to the server.
    /// </summary>
    ObservableCollection<AddLockAccessLogDto> Logs { get; }

    /// <summary>
    /// Starts the communication.
    /// </summary>
    bool Start(string baseUrl, CurrentUser user);

    /// <summary>
    /// Stops all communication.
    /// </summary>
    Task StopAsync();

    /// <summary>
    /// Updates the users current accessdata.
    /// </summary>
    Task UpdateAccessData(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gibt einen von Android geprüften String aus einem Byte-Array zurück, welches die Beschreibung eines Schlosses enthält. 
    /// </summary>
    /// <param name="serialNumber">Seriennummer des Schlosses.</param>
    /// <returns>Beschreibungstext des Schlosses.</returns>
    string GetDescriptionFromLockLocked(string serialNumber, BleGalnerelLock galnerelLock);

    /// <summary>
    /// Indicates that the app goes to offlinemodus.
    /// </summary>
    void SetOfflineModus();

    /// <summary>
    /// Adds the log to the log cache.
    /// </summary>
    void AddLog(AddLockAccessLogDto log);
  }

}
