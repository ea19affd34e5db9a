/*
 * Keeps the user's offline copy of lock access rights in sync with the server and queues lock
 * access logs for upload. Both are persisted in Xamarin.Essentials Preferences under keys prefixed
 * with Configuration.UserGuid and Configuration.Username. Start reloads the stored log queue,
 * starts a refresh loop and a log upload loop, loads access data and connects a SignalR hub whose
 * events trigger reloads. StopAsync cancels the shared token and stops the hub. SetOfflineModus
 * fills the collections from the stored copy and makes the update methods return early.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using bLockManager.Data;
using bLockManager.Interfaces;
using bLockManager.Models;
using DraneTra.ClientLibrary.API.v0;
using DraneTra.ClientLibrary.API.v0.DTO.LockAccess;
using DraneTra.ClientLibrary.API.v0.DTO.LockAccessLogs;
using DraneTra.ClientLibrary.API.v0.DTO.Users;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using Prism.Mvvm;
using Xamarin.Essentials;

namespace bLockManager.Services {
	public class SynchronizationService : BindableBase, ISynchronizationService {
		#region ::Fields::

		private readonly IUsersApi usersApi;
		private readonly ILockAccessApi lockAccessApi;
		private readonly ILockAccessLogsApi lockAccessLogApi;
		private readonly DraneTra.ClientLibrary.ICommunicationService communicationService;
		private Task refreshTask;
		private Task logTask;
		private CancellationTokenSource cancellationTokenSource;
		private bool lastPollSucceeded;
		private bool offlineModus;
		private bool syncLost;
		private DateTime? lastSuccessfullPollTime;
		private HubConnection hubConnection;
		public ICurrentUser currentUser { get; set; }

		#endregion ::Fields::

		#region ::Properties::
		public ObservableCollection<OfflineAccessLockDto> UserAccessRights { get; set; }
		public ObservableCollection<LockBarrelData> UserLockBarrels { get; set; }
		public ObservableCollection<AddLockAccessLogDto> Logs { get; }
		/// <summary>
		/// Guards UserAccessRights and UserLockBarrels while UpdateAccessData rebuilds them and
		/// GetDescriptionFromLockLocked reads them.
		/// </summary>
		private readonly object _accessRightsLock = new object ();
		/// <summary>
		/// Guards the Logs queue between AddLog and the upload loop.
		/// </summary>
		private readonly object _logsLock = new object ();
		private SynchronizationServiceState state = SynchronizationServiceState.Disconnected;

		/// <summary>
		/// Gets the current service state
		/// </summary>
		/// <remarks>
		/// Use <see cref="Start(string, CurrentUser)"/> and <see cref="StopAsync"/> to control the service state</remarks>
		public SynchronizationServiceState State {
			get => this.state;
			private set => this.SetProperty ( ref this.state, value );
		}

		private string connectionState = "Disconnected";

		public string ConnectionState {
			get => connectionState;
			private set => this.SetProperty ( ref this.connectionState, value );
		}

		public bool LastPollSucceeded {
			get => this.lastPollSucceeded;
			private set => this.SetProperty ( ref this.lastPollSucceeded, value );
		}

		public bool OfflineModus {
			get => this.offlineModus;
			private set => this.SetProperty ( ref this.offlineModus, value );
		}

		public bool SyncLost {
			get => this.syncLost;
			private set => this.SetProperty ( ref this.syncLost, value );
		}


		public DateTime? LastSuccessfullPollTime {
			get => this.lastSuccessfullPollTime;
			private set => this.SetProperty ( ref this.lastSuccessfullPollTime, value );
		}

		public object Dispatcher { get; private set; }

		#endregion ::Properties::

		#region ::Constructors::

		public SynchronizationService ( IUsersApi usersApi,
			ILockAccessApi lockAccessApi,
			ILockAccessLogsApi lockAccessLogApi,
			DraneTra.ClientLibrary.ICommunicationService communicationService ) {
			this.usersApi = usersApi ?? throw new ArgumentNullException ( nameof ( usersApi ) );
			this.lockAccessApi = lockAccessApi ?? throw new ArgumentNullException ( nameof ( lockAccessApi ) );
			this.lockAccessLogApi = lockAccessLogApi ?? throw new ArgumentNullException ( nameof ( lockAccessLogApi ) );
			this.communicationService = communicationService ?? throw new ArgumentNullException ( nameof ( communicationService ) );
			UserAccessRights = new ObservableCollection<OfflineAccessLockDto> ();
			UserLockBarrels = new ObservableCollection<LockBarrelData> ();
			Logs = new ObservableCollection<AddLockAccessLogDto> ();
			currentUser = null;
		}

		#endregion ::Constructors::

		#region ::Methods::

		/// <summary>
		/// Starts the service synchronization
		/// </summary>
		public bool Start ( string hubsUrl, bLockManager.Models.CurrentUser user ) {
			// Cleared before the state check, so even a call that returns early leaves offline
			// mode, and the update methods run again afterwards.
			this.OfflineModus = false;
			// Offline mode runs no loops and no hub, so it is left like a stopped service.
			if ( this.State != SynchronizationServiceState.Disconnected && this.State != SynchronizationServiceState.OfflineModus ) {
				// Returns true when the service is already connected and false while a stop is
				// still running.
				return this.State != SynchronizationServiceState.Disconnecting;
			}
			// Any failure to read or parse the stored queue is swallowed and leaves Logs empty.
			// The user null check below only comes after this reload.
			Logs.Clear ();

			try {
				foreach ( var log in JsonConvert.DeserializeObject<ObservableCollection<AddLockAccessLogDto>> ( Preferences.Get ( Configuration.UserGuid + Configuration.Username + "Logs", "" ) ) ) {
					Logs.Add ( log );
				}
			} catch { }
			this.currentUser = user ?? throw new ArgumentNullException ( nameof ( user ) );
			this.LastSuccessfullPollTime = null;
			this.LastPollSucceeded = false;
			// One token source is shared by both loops, the initial load and the hub connection,
			// so the single Cancel in StopAsync reaches all of them.
			this.cancellationTokenSource = new CancellationTokenSource ();

			this.refreshTask = Task.Run ( () => this.ExecuteRefreshLoop ( user, this.cancellationTokenSource.Token ) );
			this.logTask = Task.Run ( () => this.ExecuteLogLoop ( this.cancellationTokenSource.Token ) );

			// Set before the hub connect because StartConnectionAsync and the Closed handler only
			// act while the state is Connected. The access-data load and the connect below are not
			// awaited, so Start returns true before either finishes.
			this.State = SynchronizationServiceState.Connected;
			UpdateAccessData ( this.cancellationTokenSource.Token );

			ConnectionState = "Disconnected";
			this.ConfigureNotificationHub ( hubsUrl );
			this.StartConnectionAsync ( this.cancellationTokenSource.Token );
			return true;
		}

		public async Task UpdateAccessData ( CancellationToken cancellationToken = default ) {
			if ( this.OfflineModus ) {
				return;
			}
			// Retries every 200 ms until the server answers successfully. The token is checked
			// between attempts, so with the default token the retries continue until success.
			var result = await this.lockAccessApi.RequestOfflineAccessDataAsync ();
			cancellationToken.ThrowIfCancellationRequested ();
			while ( !result.Succeeded ) {
				await Task.Delay ( 200 );
				cancellationToken.ThrowIfCancellationRequested ();
				result = await lockAccessApi.RequestOfflineAccessDataAsync ();
			}

			if ( result.Succeeded ) {
				string serializedLocks;
				// Both collections are cleared and refilled under the lock, so a lookup never sees
				// them half built. Each barrel of each lock becomes one LockBarrelData; e.g. two
				// locks with 3 and 1 barrels give 2 access rights and 4 barrel entries. The JSON
				// snapshot is taken inside the same lock.
				lock ( _accessRightsLock ) {
					this.UserAccessRights.Clear ();
					UserLockBarrels.Clear ();
					foreach ( var accessLock in result.Data ) {
						this.UserAccessRights.Add ( accessLock );
						foreach ( OfflineAccessLockDto.LockBarrelDto barrel in accessLock.LockBarrels ) {
							LockBarrelData lockInfo = new LockBarrelData ( accessLock.SystemId, accessLock.Name, barrel.Description, accessLock.Address, accessLock, barrel );
							UserLockBarrels.Add ( lockInfo );
						}
					}
					serializedLocks = JsonConvert.SerializeObject ( this.UserAccessRights );
				}
				string serializedUser = JsonConvert.SerializeObject ( this.currentUser );

				// SetOfflineModus reads these three keys back, and this timestamp format is one
				// that DateTime.Parse there can read.
				this.LastSuccessfullPollTime = DateTime.Now;
				string value = DateTime.Now.ToString ( "yyyy-MM-dd HH:mm:ss" );
				Preferences.Set ( Configuration.UserGuid + Configuration.Username + "SCurrentUser", serializedUser );
				Preferences.Set ( Configuration.UserGuid + Configuration.Username + "SUserAccessRights", serializedLocks );
				Preferences.Set ( Configuration.UserGuid + Configuration.Username + "LastSyncTime", value );
			}
		}


		public void SetOfflineModus () {
			// Setting OfflineModus makes UpdateAccessData and UpdateUser return immediately, so
			// hub events and loops cannot overwrite the restored data.
			this.State = SynchronizationServiceState.OfflineModus;
			ConnectionState = "Offline mode";
			this.OfflineModus = true;

			// Any missing or unparsable stored value ends the restore silently. If the
			// access-rights JSON fails after the Clear calls, both collections stay empty and the
			// last poll time keeps its old value.
			try {
				var userString = Preferences.Get ( Configuration.UserGuid + Configuration.Username + "SCurrentUser", "" );
				var accessRightsString = Preferences.Get ( Configuration.UserGuid + Configuration.Username + "SUserAccessRights", "" );
				var lastSyncString = Preferences.Get ( Configuration.UserGuid + Configuration.Username + "LastSyncTime", "" );

				currentUser = JsonConvert.DeserializeObject<CurrentUser> ( userString );
				currentUser.Update ( currentUser.me );
				
				this.UserAccessRights.Clear ();
				UserLockBarrels.Clear ();
				foreach ( var accessLock in JsonConvert.DeserializeObject<ObservableCollection<OfflineAccessLockDto>> ( accessRightsString ) ) {
					this.UserAccessRights.Add ( accessLock );
					foreach ( OfflineAccessLockDto.LockBarrelDto barrel in accessLock.LockBarrels ) {
						LockBarrelData lockInfo = new LockBarrelData ( accessLock.SystemId, accessLock.Name, barrel.Description, accessLock.Address, accessLock, barrel );
						UserLockBarrels.Add ( lockInfo );
					}
				}

				this.LastSuccessfullPollTime = DateTime.Parse ( lastSyncString );
			} catch ( Exception ) {
			}
		}

		public string GetDescriptionFromLockLocked ( string serialNumber, BleGalnerelLock galnerelLock ) {
			lock ( _accessRightsLock ) {
				galnerelLock.IsKnown = false;
				if ( UserAccessRights != null ) {
					foreach ( OfflineAccessLockDto lockData in UserAccessRights ) {
						// SystemId is turned into uppercase hex without separators, e.g. bytes 0A
						// FF become "0AFF". The comparison is ordinal and case-sensitive, so
						// serialNumber must use the same form.
						if ( BitConverter.ToString ( lockData.SystemId ).Replace ( "-", "" ).Equals ( serialNumber ) ) {
							// Name is set as soon as the system matches, even if no barrel index
							// matches. IsKnown and Description are set only for a matching barrel;
							// otherwise an empty string is returned.
							galnerelLock.Name = lockData.Name;
							foreach ( OfflineAccessLockDto.LockBarrelDto barrel in lockData.LockBarrels ) {
								if ( barrel.Index == galnerelLock.Index ) {
									galnerelLock.IsKnown = true;
									galnerelLock.Description = barrel.Description;
									return barrel.Description;
								}
							}
						}
					}
				}
				return "";
			}
		}


		/// <summary>
		/// Stops the permanent data synchronization
		/// </summary>
		/// <remarks>Use <see cref="SynchronizationService.State"/> to check if syncronization has been stopped</remarks>
		public async Task StopAsync () {
			// ConnectionState changes even when the service is not Connected, such as in offline
			// mode, before the early return.
			ConnectionState = "Offline";
			if ( this.State != SynchronizationServiceState.Connected ) {
				return;
			}

			// Disconnecting makes Start return false, ends the hub retry loop and keeps the Closed
			// handler from reconnecting. Clearing currentUser makes the UserChanged handler do
			// nothing.
			this.State = SynchronizationServiceState.Disconnecting;
			currentUser = null;

			this.cancellationTokenSource.Cancel ();
			await this.refreshTask;
			this.refreshTask.Dispose ();
			this.refreshTask = null;

			await this.logTask;
			this.logTask.Dispose ();
			this.logTask = null;

			this.cancellationTokenSource.Dispose ();
			this.cancellationTokenSource = null;
			// The Closed handler is detached before stopping, so a deliberate stop does not start
			// a reconnect.
			// Without a hub URL no hub connection was made.
			if ( this.hubConnection != null ) {
				this.hubConnection.Closed -= this.HubConnection_Closed;
				await this.hubConnection.StopAsync ();
			}
			this.hubConnection = null;
			this.State = SynchronizationServiceState.Disconnected;
		}

		private async void ExecuteRefreshLoop ( bLockManager.Models.CurrentUser user, CancellationToken cancellationToken ) {
			while ( true ) {
				try {
					cancellationToken.ThrowIfCancellationRequested ();
					// Neither update is awaited; both run alongside the loop, which then waits
					// 1,000,000 ms (about 16.7 minutes). The delay takes no token, so cancellation
					// is only seen when the next pass starts.
					this.UpdateUser ( this.currentUser, this.cancellationTokenSource.Token );
					this.UpdateAccessData ( this.cancellationTokenSource.Token );

				}
				catch ( OperationCanceledException ) {
					// end task
					break;
				}
				catch ( Exception ) {
				}
				await Task.Delay ( 1000000 );
			}
		}

		private void ConfigureNotificationHub ( string baseUrl ) {
			if ( string.IsNullOrEmpty ( baseUrl ) ) {
				return;
			}

			// Example: a base of "x" and a base of "x/" both yield "x/notifications".
			var url = baseUrl.EndsWith ( '/' ) ? baseUrl + "notifications" : baseUrl + "/notifications";
			this.hubConnection = new HubConnectionBuilder ()
				.WithUrl ( url, options => {
					// The token is read from the communication service each time the client asks
					// for one, not captured once here.
					options.AccessTokenProvider = () => Task.FromResult ( this.communicationService.AccessToken );
				} )
				.Build ();

			// Access-right and lock changes reload only the access data.
			this.hubConnection.On<int, string> ( "AccessRightChanged", ( id, action ) => {
				string.Format ( "AccessRightChanged: {0} - {1}", id, action );
				this.UpdateAccessData ( cancellationTokenSource.Token );
			} );

			this.hubConnection.On<int, string> ( "LockChanged", ( id, action ) => {
				string.Format ( "LockChanged: {0} - {1}", id, action );
				this.UpdateAccessData ( cancellationTokenSource.Token );
			} );

			this.hubConnection.On<int, string> ( "UserChanged", ( id, action ) => {
				string.Format ( "UserChanged: {0} - {1}", id, action );
				// A user change reloads the user and then the access data. This happens only while
				// the service is connected and has a user, which StopAsync clears.
				if ( this.State == SynchronizationServiceState.Connected && this.currentUser != null ) {
					UpdateUser ( this.currentUser, cancellationTokenSource.Token );
					this.UpdateAccessData ( this.cancellationTokenSource.Token );
				}
			} );

			hubConnection.Closed += this.HubConnection_Closed;
		}

		private async Task HubConnection_Closed ( Exception exception ) {
			// Any close that reaches this handler marks the connection offline and the last poll
			// as failed.
			ConnectionState = "Offline";
			this.LastPollSucceeded = false;
			// Reconnects only after an unexpected close (exception is non-null) while the service still
			// counts as Connected.
			if ( this.State == SynchronizationServiceState.Connected && exception != null ) {
				this.SyncLost = true;
				this.StartConnectionAsync ( this.cancellationTokenSource.Token );
			}
		}

		private async Task StartConnectionAsync ( CancellationToken cancellationToken ) {
			// Retries every 5 seconds while the service is Connected and the hub is not.
			// Cancellation ends the loop; any other failure only leads to the next attempt.
			while ( this.State == SynchronizationServiceState.Connected && this.hubConnection.State != HubConnectionState.Connected ) {
				try {
					cancellationToken.ThrowIfCancellationRequested ();
					await this.hubConnection.StartAsync ( cancellationToken );
					// A successful connect also reloads the user and access data and clears
					// SyncLost. The reloads are not awaited, so the flags below are set before
					// they finish.
					UpdateUser ( this.currentUser, this.cancellationTokenSource.Token );
					this.UpdateAccessData ( this.cancellationTokenSource.Token );

					this.LastSuccessfullPollTime = DateTime.Now;
					this.LastPollSucceeded = true;
					this.SyncLost = false;
					ConnectionState = "Connected";
					break;
				}
				catch ( OperationCanceledException ) {
					break;
				}
				catch ( Exception ) {
				}
				await Task.Delay ( 5000 );
			}
		}

		private async Task UpdateUser ( ICurrentUser user, CancellationToken cancellationToken ) {
			if ( this.OfflineModus ) {
				return;
			}

			try {
				var result = await this.usersApi.GetMeAsync ( cancellationToken );
				cancellationToken.ThrowIfCancellationRequested ();
				// The fetched profile is applied only when its UserId matches the user being
				// updated; other results are ignored. On success the user and sync time are stored
				// under the same keys that SetOfflineModus reads.
				if ( result.Succeeded && result.Data.UserId == user.UserId ) {

					user.Update ( result.Data );
					string serializedUser = JsonConvert.SerializeObject ( user );
					this.LastSuccessfullPollTime = DateTime.Now;
					string value = DateTime.Now.ToString ( "yyyy-MM-dd HH:mm:ss" );
					Preferences.Set ( Configuration.UserGuid + Configuration.Username + "SCurrentUser", serializedUser );
					Preferences.Set ( Configuration.UserGuid + Configuration.Username + "LastSyncTime", value );

				}
			}
			catch ( OperationCanceledException ) {
			}
		}




		public void AddLog ( AddLockAccessLogDto log ) {
			try {
				// The whole queue is serialized again on each add, so the persisted copy matches
				// memory and Start can reload unsent logs. Any failure is swallowed.
				lock ( _logsLock ) {
					this.Logs.Add ( log );
					string serializedLogs = JsonConvert.SerializeObject ( this.Logs );
					Preferences.Set ( Configuration.UserGuid + Configuration.Username + "Logs", serializedLogs );
				}
			} catch {

			}
		}

		private async void ExecuteLogLoop ( CancellationToken cancellationToken ) {
			while ( true ) {
				try {
					cancellationToken.ThrowIfCancellationRequested ();
					// Uploads the oldest log first, one per pass every 400 ms. A log is removed
					// and the stored queue rewritten only after the server accepts it, so a failed
					// upload is retried on the next pass in the same order.
					if ( Logs.Count > 0 ) {
						AddLockAccessLogDto log = Logs.First ();
						if ( ( await lockAccessLogApi.AddLockAccessLogAsync ( currentUser.OrganisationId, log ) ).Succeeded ) {
							try {
								lock ( _logsLock ) {
									this.Logs.Remove ( log );
									string serializedLogs = JsonConvert.SerializeObject ( this.Logs );
									Preferences.Set ( Configuration.UserGuid + Configuration.Username + "Logs", serializedLogs );
								}
							} catch {

							}
						}
					}
					await Task.Delay ( 400 );
				}
				catch ( OperationCanceledException ) {
					// end task
					break;
				}
				catch ( Exception ) {
					//Fail silent
				}
			}
		}

		#endregion ::Methods::
	}
}
