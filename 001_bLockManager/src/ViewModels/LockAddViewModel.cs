/*
 * Backs a page that creates a new lock: it gathers the form input, can read a physical lock over
 * Bluetooth LE, submits the lock to the server through ILocksApi and can then configure the lock
 * hardware. Arriving on the page starts a BLE scan. The lock-selection popup stores the chosen
 * device in bleGalnerelLock, connects to it and asks for its state. ExecuteCreateCommand trims and
 * parses the inputs, collecting messages in parseErrors, then posts an AddLockDto. If hardware
 * setup was requested, InitDevice uses the same BLE connection and the cancellationTokenSource
 * created for that save. Leaving or destroying the page clears the form and drops the connection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using bLockManager.Data;
using bLockManager.Interfaces;
using bLockManager.Services;
using DraneTra.ClientLibrary;
using DraneTra.ClientLibrary.API.v0;
using DraneTra.ClientLibrary.API.v0.DTO.Locks;
using GALNEREL.BelviDor.Communication;
using GALNEREL.BelviDor.Defines;
using GALNEREL.BelviDor.Services;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Prism.Services.Dialogs;
using Xamarin.Essentials;

namespace bLockManager.ViewModels
{
    /// <summary>
    /// Form state for adding a lock, exposed as bindable properties through SetProperty so the page
    /// updates when a value changes.
    /// </summary>
    public class LockAddViewModel : ViewModelBase
    {
        private string systemId = "";
        private string name = "";
        private string address = "";
        private string latitude = "";
        private string longitude = "";
        private string offlineKey = "";
        private string onlineKey = "";
        private string installationKey = "";
        private bool overrideChargingTime;
        private string customChargingTime = "";
        private bool configureHardwareOnAdd;
        private bool hardwareInit;
        /// <summary>
        /// Required server client; the constructor rejects null, unlike the dialog and BLE
        /// services.
        /// </summary>
        private readonly ILocksApi locksApi;
        private readonly Regex LockBarrelPropertyNameKeyRegex = new Regex(@"LockBarrels\[(\d+)\]\.(.+)", RegexOptions.Compiled);
        private LockDto lockDto;
        private int? lockId;
        private string parseErrors = "";
        /// <summary>
        /// The lock picked in the selection popup. Its BleDevice stays connected until navigation
        /// away or Destroy cancels the connection.
        /// </summary>
        private BleGalnerelLock bleGalnerelLock;

        /// <summary>
        /// Replaced with fresh instances each time a lock is selected, so packets built after a
        /// selection use the new crypto state.
        /// </summary>
        private CryptoService cryptoService;
        private LockCommandPacketFactory packetFactory;

        private IDialogService PopupDialogService;
        /// <summary>
        /// Exists only while ExecuteCreateCommand runs; the finally block sets it back to null.
        /// InitDevice reads its token, so InitDevice needs a save in progress.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        public int SystemIdFieldLength { get; } = 2 * DataSizes.ChipIdSize; // 8 byte hexadecimal encoded
        public int KeyFieldLength { get; } = 2 * DataSizes.KeySize; // 16 byte hexadecimal encoded

        /// <summary>
        /// Rows for the lock's handles. The constructor seeds one empty row,
        /// ExecuteAddHandleCommand allows at most 8, and ClearFields empties the list.
        /// </summary>
        public ObservableCollection<LockDetailsBarrel> Barrels { get; set; } = new ObservableCollection<LockDetailsBarrel>();

        public IBleCommunicationService bleCommunicationService { get; }
        public ICurrentUser currentUser { get; set; }

        public string SystemId
        {
            get => systemId;
            set => SetProperty(ref systemId, value);
        }

        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        public string Address
        {
            get => address;
            set => SetProperty(ref address, value);
        }

        public string Latitude
        {
            get => latitude;
            set => SetProperty(ref latitude, value);
        }

        public string Longitude
        {
            get => longitude;
            set => SetProperty(ref longitude, value);
        }

        public string OfflineKey
        {
            get => offlineKey;
            set => SetProperty(ref offlineKey, value);
        }

        public string OnlineKey
        {
            get => onlineKey;
            set => SetProperty(ref onlineKey, value);
        }

        public string InstallationKey
        {
            get => installationKey;
            set => SetProperty(ref installationKey, value);
        }

        public bool OverrideChargingTime
        {
            get => overrideChargingTime;
            set => SetProperty(ref overrideChargingTime, value);
        }

        public string CustomChargingTime
        {
            get => customChargingTime;
            set => SetProperty(ref customChargingTime, value);
        }

        public bool ConfigureHardwareOnAdd
        {
            get => configureHardwareOnAdd;
            set => SetProperty(ref configureHardwareOnAdd, value);
        }

        public Boolean HardwareInit
        {
            get => hardwareInit;
            set => SetProperty(ref hardwareInit, value);
        }

        /// <summary>
        /// Key fields are visible with the view privilege, but editing them also needs the
        /// edit-keys privilege.
        /// </summary>
        public bool ShowKeys => HasViewKeysPrivilege;

        public bool CanEditKeys => HasViewKeysPrivilege && HasEditKeysPrivilege;

        #region UI states

        /// <summary>
        /// Set once in the constructor from the current user and not refreshed afterwards.
        /// </summary>
        public bool HasEditPrivilege { get; set; }
        public bool HasViewKeysPrivilege { get; set; }
        public bool HasEditKeysPrivilege { get; set; }

        private bool isRefreshing;
        public bool IsRefreshing
        {
            get => isRefreshing;
            // IsBusy is computed from this flag, so its change notification is raised here as
            // well.
            protected set => SetProperty(ref isRefreshing, value, () => RaisePropertyChanged(nameof(IsBusy)));
        }

        private bool isSavingChanges;
        public bool IsSavingChanges
        {
            get => isSavingChanges;
            // Raises IsBusy for the same reason; the create, add-handle and delete-handle commands
            // all check IsBusy.
            protected set => SetProperty(ref isSavingChanges, value, () => RaisePropertyChanged(nameof(IsBusy)));
        }

        private bool isConnecting;
        public bool IsConnecting
        {
            get => isConnecting;
            // Does not feed into IsBusy, so a BLE connection attempt does not block saving.
            set => SetProperty(ref isConnecting, value);
        }

        /// <summary>
        /// True while a refresh or a save runs. It stops a second tap on Create from sending a
        /// second AddLockAsync.
        /// </summary>
        public bool IsBusy => IsRefreshing || IsSavingChanges;

        #endregion

        #region Commands

        private DelegateCommand addHandle;
        /// <summary>
        /// Each command is created on first access and then reused, so bindings always see the same
        /// instance.
        /// </summary>
        public DelegateCommand AddHandle => addHandle ?? (addHandle = new DelegateCommand(ExecuteAddHandleCommand));

        private DelegateCommand<LockDetailsBarrel> deleteLockBarrelCommand;
        public DelegateCommand<LockDetailsBarrel> DeleteLockBarrelCommand => deleteLockBarrelCommand ?? (deleteLockBarrelCommand = new DelegateCommand<LockDetailsBarrel>(ExecuteDeleteLockBarrelCommand));

        private DelegateCommand selectLock;
        public DelegateCommand SelectLock => selectLock ?? (selectLock = new DelegateCommand(ExecuteSelectLockCmd));

        private DelegateCommand _createCommand;
        public DelegateCommand CreateCommand => _createCommand ?? (_createCommand = new DelegateCommand(ExecuteCreateCommand));

        private DelegateCommand _abortCommand;
        public DelegateCommand AbortCommand => _abortCommand ?? (_abortCommand = new DelegateCommand(ExecuteAbortCommand));

        private DelegateCommand _setCurrentLocation;
        public DelegateCommand SetCurrentLocation => _setCurrentLocation ?? (_setCurrentLocation = new DelegateCommand(ExecuteCurrentLocationCommand));

        private DelegateCommand selectBleLockCommand;

        private DelegateCommand addLockBarrelCommand;

        public bool IsMapClicked = false;

        private int height = 100;
        public int Height
        {
            get => height;
            set => SetProperty(ref height, value);
        }

        /// <summary>
        /// Height of the handle list. ExecuteAddHandleCommand and ExecuteDeleteLockBarrelCommand
        /// set it to 135 per row plus 40, so 3 rows give 445.
        /// </summary>
        private int editHeight = 175;
        public int EditHeight
        {
            get => editHeight;
            set => SetProperty(ref editHeight, value);
        }

        #endregion

        /// <summary>
        /// Throws if there is no synchronization service or no connected user, because privileges
        /// and the organisation id come from that user.
        /// </summary>
        public LockAddViewModel(INavigationService navigationService, IPageDialogService dialogService, IDialogService popupDialogService, IBleCommunicationService bleCommunicationService, ILocksApi locksApi, ISynchronizationService synchronizationService) : base(navigationService, dialogService)
        {
            this.currentUser = synchronizationService?.currentUser ?? throw new Exception("View model requires connected user");

            this.locksApi = locksApi ?? throw new ArgumentNullException(nameof(locksApi));

            HasEditPrivilege = currentUser.HasUpdateLockPrivilege;
            HasViewKeysPrivilege = currentUser.HasViewLockKeysPrivilege;
            HasEditKeysPrivilege = currentUser.HasUpdateLockKeysPrivilege;

            this.PopupDialogService = popupDialogService;
            this.bleCommunicationService = bleCommunicationService;
            cryptoService = new CryptoService();
            packetFactory = new LockCommandPacketFactory(cryptoService, new UtcIso8601DateTimeService());
            // Starts the form with one handle row so at least one barrel is shown before the user
            // adds more.
            Barrels.Add(new LockDetailsBarrel());
        }

        /// <summary>
        /// Same cleanup as OnNavigatedFrom: clear the form, stop scanning and cancel any BLE
        /// connection. Any exception is swallowed so teardown cannot fail.
        /// </summary>
        public override void Destroy()
        {
            try
            {
                ClearFields();
                bleCommunicationService.StopScan();

                if (bleGalnerelLock != null)
                {
                    bleGalnerelLock.BleDevice.CancelConnection();
                }
            }
            catch { }
        }

        ~LockAddViewModel()
        {
        }

        /// <summary>
        /// Leaves the page without saving; OnNavigatedFrom then clears the form and disconnects.
        /// </summary>
        public async void ExecuteAbortCommand()
        {
            await NavigationService.GoBackAsync();
        }

        /// <summary>
        /// Rescans each time the page is shown, so the selection popup can list nearby locks.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            bleCommunicationService.RefreshLocks();
            bleCommunicationService.StartScanDevices();
        }

        /// <summary>
        /// ClearFields also empties Barrels, so the one-row seed from the constructor is not
        /// restored here. ConfigureHardwareOnAdd and HardwareInit are not reset.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            try
            {
                ClearFields();
                bleCommunicationService.StopScan();

                if (bleGalnerelLock != null)
                {
                    bleGalnerelLock.BleDevice.CancelConnection();
                }
            }
            catch { }
        }

        /// <summary>
        /// Uses the last cached location, not a fresh fix. The coordinates are written with
        /// current-culture ToString, the same culture ParseCoordinate reads them back with.
        /// </summary>
        public async void ExecuteCurrentLocationCommand()
        {
            var location = await Geolocation.GetLastKnownLocationAsync();
            if (location != null)
            {
                Latitude = location.Latitude.ToString();
                Longitude = location.Longitude.ToString();

                await DialogService.DisplayAlertAsync("Position was set", "The lock position was set to the current location. Please use the map to check the location and adjust it if necessary.", "OK");
            }
            else
            {
                // The form is left unchanged when no location is known.
                await DialogService.DisplayAlertAsync("Location not found", "Location could not be determined. Please check location settings.", "Retry");
            }
        }

        /// <summary>
        /// Opens the BLE lock picker. Everything after the user's choice runs in the dialog
        /// callback, so the outer try only covers showing the dialog itself.
        /// </summary>
        public void ExecuteSelectLockCmd()
        {
            DialogParameters parameters = new DialogParameters();

            try
            {
                PopupDialogService.ShowDialog("SelectBleLockDialog", parameters, async dialogResult =>
                {
                    // When the dialog closes without a lock, this is null and nothing else
                    // happens.
                    bleGalnerelLock = dialogResult.Parameters.GetValue<BleGalnerelLock>("BleLock");

                    if (bleGalnerelLock != null)
                    {
                        // The lock's serial number fills the device ID field; ParseLockSystemId
                        // later checks it as hex.
                        SystemId = bleGalnerelLock.SerialNumber;

                        try
                        {
                            // Scanning is stopped before connecting to the chosen device.
                            bleCommunicationService.StopScan();

                            // A failed connection shows the Bluetooth error and skips the state
                            // query.
                            if (!await bleCommunicationService.connectToDeviceWithService(bleGalnerelLock.BleDevice))
                            {
                                ErrorBT();
                                return;
                            }

                            cryptoService = new CryptoService();

                            packetFactory = new LockCommandPacketFactory(cryptoService, new UtcIso8601DateTimeService());

                            // A get-state command built by the new factory and sent over the
                            // connection just made.
                            var packet = packetFactory.CreateGetStateCommand();

                            if (packet == null)
                            {
                                Console.WriteLine("Create paket error");
                            }

                            var result = await bleCommunicationService.SendCommandAsync(packet);
                            Console.WriteLine("ExecuteStatusCommand  - result: " + result.Successful);

                            if (result.ReceivedData != null)
                            {
                                Console.WriteLine("ExecuteStatusCommand  - ReceivedData: " + BitConverter.ToString(result.ReceivedData.ToArray()));

                                // The reply is parsed only if data came back; a reply without data
                                // sets nothing.
                                var response = new LockResponseDataParser().ParseGetStateCommandResponse(result.ReceivedData);

                                // Only an installation key with neither offline nor online key
                                // counts as an unconfigured lock. This only ever sets HardwareInit
                                // to true; nothing here sets it back to false.
                                if (response.InstallKeyIsSet && !response.OfflineKeyIsSet && !response.OnlineKeyIsSet)
                                {
                                    HardwareInit = true;
                                    await DialogService.DisplayAlertAsync("Lock not configured", "The selected lock is not configured.", "Ok");
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // An exception during connect or the state query clears the connecting
                            // flag and shows the Bluetooth error.
                            IsConnecting = false;
                            ErrorBT();
                            Console.WriteLine(e.StackTrace);
                            Console.WriteLine(e.Message);
                        }
                    }

                });
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Fire-and-forget alert, so callers such as the dialog callback do not wait for it to
        /// close.
        /// </summary>
        public async void ErrorBT()
        {
            await DialogService.DisplayAlertAsync("Bluetooth-Error", "An error has occurred, the Bluetooth connection has been broken.", "Ok");
        }

        /// <summary>
        /// Save flow: trim, validate, post the lock, then optionally configure the hardware. Every
        /// exit path resets IsSavingChanges in the finally block.
        /// </summary>
        protected async void ExecuteCreateCommand()
        {
            if (IsBusy)
            {
                return;
            }

            IsSavingChanges = true;
            cancellationTokenSource = new CancellationTokenSource();

            try
            {
                // Trims before parsing, so stray spaces do not fail the hex and number checks.
                TrimInputFields();

                bool deviceConfigurationFailed = false;
                // Messages from the previous attempt are cleared; each failed field below appends
                // one "\r\n• " bullet line.
                parseErrors = "";

                byte[] parsedInstallationKey = null;
                byte[] parsedOfflineKey = null;
                byte[] parsedOnlineKey = null;


                // An empty device ID passes and yields a null systemId. A non-empty one must be
                // exactly SystemIdFieldLength hex characters.
                if (ParseLockSystemId(SystemId, out byte[] systemId) == false)
                {
                    parseErrors += "\r\n• " + "Device ID (hex values, length: 16)";
                    deviceConfigurationFailed = true;
                }


                // Because of the short-circuit ||, a bad device ID skips ParseInputsAndShowErrors,
                // so the alert then lists only the device ID.
                if (deviceConfigurationFailed || !ParseInputsAndShowErrors(true, out string name, out string address, out double? latitude, out double? longitude, out ushort? customChargingTime, out parsedOnlineKey, out parsedOfflineKey, out parsedInstallationKey))
                {
                    await DialogService.DisplayAlertAsync("Error", "Please check the following entries: \r\n" + parseErrors, "OK");
                    return;
                }



                var lockData = new AddLockDto
                {
                    SystemId = systemId,
                    Name = name,
                    Address = address,
                    Latitude = latitude,
                    Longitude = longitude,
                    CustomChargingTime = customChargingTime,
                    OnlineKey = parsedOnlineKey,
                    OfflineKey = parsedOfflineKey,
                    InstallationKey = parsedInstallationKey,
                    LockBarrels = Barrels.Select(x => new AddLockDto.LockBarrelDto
                    {
                        Index = x.Index,
                        Description = x.Description,
                        CustomOpeningTime = x.CustomOpeningTimeValue
                    }).ToList()
                };
                var result = await locksApi.AddLockAsync(currentUser.OrganisationId, lockData, cancellationTokenSource.Token);
                // A cancelled token ends the save here; TaskCanceledException is caught below and
                // nothing is shown.
                cancellationTokenSource.Token.ThrowIfCancellationRequested();
                if (result.Succeeded)
                {
                    bool IsConfigured = true;

                    if (ConfigureHardwareOnAdd)
                    {
                        // Hardware setup uses the LockDto returned by the server, which carries
                        // the lock id and keys InitDevice needs.
                        IsConfigured = await InitDevice(result.Data);
                    }

                    if (IsConfigured)
                    {
                        await DialogService.DisplayAlertAsync("Success", "The lock was created and has been configured successfully.", "OK");

                        await NavigationService.GoBackAsync();
                    }
                    else
                    {
                        // The lock already exists on the server at this point, so the page stays
                        // open instead of going back.
                        await DialogService.DisplayAlertAsync("Error", "The lock was created but could not be configured.", "Ok");
                    }
                    return;

                }

                var errorMessage = "An error occurred during the request";
                // Use extension method to get parsed server error message
                try
                {
                    // The server's message is used when available. If it throws or is blank, the
                    // generic text stays.
                    errorMessage = Configuration.GetErrorMessage(result);
                    if (String.IsNullOrWhiteSpace(errorMessage))
                    {
                        errorMessage = "An error occurred during the request";
                    }
                }
                catch { }

                // Forbidden replies get their own message in place of the server's text.
                if (result.RequestError == RequestError.Forbidden)
                {
                    // Specific error handling
                    await DialogService.DisplayAlertAsync("Access denied", "You might be part of a group with no access to this function.", "OK");
                    return;
                }

                await DialogService.DisplayAlertAsync("Error", errorMessage, "OK");
                return;

            }
            catch (TaskCanceledException)
            {
                return;
            }
            finally
            {
                // Cleared so InitDevice cannot be reached with a token from a finished save.
                cancellationTokenSource = null;
                IsSavingChanges = false;
            }
        }

        /// <summary>
        /// Returns false for a null lock, a failed server request, a failed BLE send, or any
        /// exception, such as a missing token source or a command under two bytes.
        /// </summary>
        public async Task<bool> InitDevice(LockDto lockDto)
        {
            if (lockDto == null) return false;

            try
            {
                // The server builds the configure command from the keys stored with the new lock.
                // Its reply also carries a GUID used to confirm the change.
                var response = await locksApi.RequestHardwareConfigurationAsync(currentUser.OrganisationId, lockDto.LockId, new RequestHardwareConfigurationDataDto
                {
                    InstallationKey = lockDto.InstallationKey,
                    OfflineKey = lockDto.OfflineKey,
                    OnlineKey = lockDto.OnlineKey,
                }, cancellationTokenSource.Token);

                if (!response.Succeeded)
                {
                    return false;
                }

                var hardwareChangeGuid = response.Data.RequestValidationGuid;

                var configureCommandBytes = response.Data.ConfigureCommand;

                // The server's byte array is split into a command packet: byte 0 is the command,
                // byte 1 the flags, and the rest is data. For example, [a, b, c, d] gives Command
                // a, Flags b and Data [c, d].
                ILockCommandPacket initCommand = new LockCommandPacket
                {
                    Command = configureCommandBytes[0],
                    Flags = configureCommandBytes[1],
                    Data = configureCommandBytes[2..]
                };

                // Sent over the connection made in ExecuteSelectLockCmd, so a lock must have been
                // selected and connected first.
                var result = await bleCommunicationService.SendCommandAsync(initCommand);

                if (result.Successful)
                {
                    // retry to confirm (sometimes the first request the lock gets fails)
                    for (int i = 0; i < 3; i++)
                    {
                        var hardwareValidationResponse = await locksApi.ValidateHardwareChangeAsync(
                            currentUser.OrganisationId,
                            lockDto.LockId,
                            new ValidateHardwareChangeDto() { RequestGuid = hardwareChangeGuid });

                        if (hardwareValidationResponse.Succeeded) return true;
                        // Waits one second between attempts but not after the third, so at most
                        // about two seconds are spent waiting.
                        if (i < 2) await Task.Delay(1000);
                    }

                    // We cannot be sure if the initialisation failed at this point, because the lock already was initialized via ble. 
                    // Assume success for now. The lock could be locked without being usable via API if it failed.
                    // This should be changed if the validation API would be intelligent enough to check the current state and return proper status codes.
                    return true;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
                Console.WriteLine(e.Message);
                return false;
            }

            return false;
        }

        /// <summary>
        /// Static wrapper that hands the hex string to Configuration.ToByteArray.
        /// </summary>
        public static byte[] ToByteArray(string hexString)
        {
            return Configuration.ToByteArray(hexString);
        }


        /// <summary>
        /// Rows that already have a LockBarrelId ask for confirmation; rows without one are removed
        /// at once.
        /// </summary>
        private async void ExecuteDeleteLockBarrelCommand(LockDetailsBarrel barrel)
        {
            if (IsBusy) return;

            if (barrel == null)
            {
                return;
            }

            // Warn user when barrel exists in database
            if (barrel.LockBarrelId.HasValue && !await DialogService.DisplayAlertAsync("Delete lock handle", "Are you sure you want to delete the lock handle?", "Yes", "No"))
            {
                return;
            }

            Barrels.Remove(barrel);
            EditHeight = 135 * Barrels.Count + 40;
        }

        public void ExecuteAddHandleCommand()
        {
            if (IsBusy) return;

            // Eight handle rows is the limit; further adds do nothing.
            if (Barrels.Count == 8)
            {
                return;
            }

            // The new index is one more than the highest index so far, capped at 15. Indices 0, 1
            // and 4 give 5; an empty list gives 0; a highest index of 15 gives 15 again.
            Barrels.Add(new LockDetailsBarrel
            {
                Index = Barrels.Count == 0 ? (byte)0 : (byte)Math.Min(15, Barrels.Select(x => x.Index).Max() + 1)
            });

            EditHeight = 135 * Barrels.Count + 40;
        }

        /// <summary>
        /// SecureTrim results are written back to the properties, so the page shows exactly the
        /// values that get parsed. Each barrel trims its own fields.
        /// </summary>
        private void TrimInputFields()
        {
            SystemId = SystemId.SecureTrim();
            Name = Name.SecureTrim();
            Address = Address.SecureTrim();
            Latitude = Latitude.SecureTrim();
            Longitude = Longitude.SecureTrim();
            OfflineKey = OfflineKey.SecureTrim();
            OnlineKey = OnlineKey.SecureTrim();
            InstallationKey = InstallationKey.SecureTrim();
            CustomChargingTime = CustomChargingTime.SecureTrim();
            foreach (var barrel in Barrels)
            {
                barrel.TrimInputFields();
            }
        }

        /// <summary>
        /// Appends one line to parseErrors for each bad field and returns true only when all fields
        /// are valid. The out values are always assigned, even when the result is false.
        /// </summary>
        private bool ParseInputsAndShowErrors(
            bool parseKeys,
            out string name,
            out string address,
            out double? latitude,
            out double? longitude,
            out ushort? customChargingTime,
            out byte[] onlineKey,
            out byte[] offlineKey,
            out byte[] installationKey
            )
        {
            bool inputError = false;
            // Empty name and address are sent as null, not as empty strings.
            name = String.IsNullOrEmpty(Name) ? null : Name;
            address = String.IsNullOrEmpty(Address) ? null : Address;
            if (ParseCoordinate(Latitude, out latitude) == false)
            {
                // string.Join with a single value returns that value, so this adds one bullet
                // line.
                parseErrors += "\r\n• " + string.Join("\r\n• ", "Latitude");
                inputError = true;
            }
            if (ParseCoordinate(Longitude, out longitude) == false)
            {
                parseErrors += "\r\n• " + string.Join("\r\n• ", "Longitude");
                inputError = true;
            }
            if (ParseCustomChargingTime(OverrideChargingTime, CustomChargingTime, out customChargingTime) == false)
            {
                parseErrors += "\r\n• " + string.Join("\r\n• ", "Charing time");
                inputError = true;
            }
            // With parseKeys false, all three keys come back null without being checked.
            if (parseKeys)
            {
                if (ParseKey(OfflineKey, out offlineKey) == false)
                {
                    parseErrors += "\r\n• " + string.Join("\r\n• ", "Device Key (hex values, length: 32)");
                    inputError = true;
                }
                // The same parsed Device Key bytes are sent as both the offline and the online
                // key; the OnlineKey property is not parsed here.
                onlineKey = offlineKey;
                if (ParseKey(InstallationKey, out installationKey) == false)
                {
                    parseErrors += "\r\n• " + string.Join("\r\n• ", "Installation Key (hex values, length: 32)");
                    inputError = true;
                }
            }
            else
            {
                offlineKey = null;
                onlineKey = null;
                installationKey = null;
            }
            // A single "Opening time" line is added no matter how many handle rows fail.
            if (!ValidateLockBarrelInputs())
            {
                parseErrors += "\r\n• " + string.Join("\r\n• ", "Opening time");
                inputError = true;
            }

            return inputError == false;
        }

        /// <summary>
        /// Only rows with an overridden opening time are checked. Their value must parse as a byte
        /// (0–255), so "300" or "" fails.
        /// </summary>
        private bool ValidateLockBarrelInputs()
        {
            bool inputError = false;

            foreach (var barrel in Barrels)
            {
                if (barrel.OverrideOpeningTime && !Byte.TryParse(barrel.CustomOpeningTime, out var duration))
                {
                    inputError = true;
                }
            }

            return inputError == false;
        }

        /// <summary>
        /// An empty input is valid and means no coordinate. Otherwise any number that
        /// Double.TryParse accepts in the current culture is used, e.g. "47.5" or "-12".
        /// </summary>
        private bool ParseCoordinate(string input, out double? coordinate)
        {
            coordinate = null;
            if (String.IsNullOrEmpty(input))
            {
                return true;
            }
            input = input.SecureTrim();
            if (Double.TryParse(input, out double parsed))
            {
                coordinate = parsed;
                return true;
            }
            return false;
        }

        /// <summary>
        /// With the override off, the result is null and always valid. With it on, the field must
        /// be a whole number from 0 to 65535, so "" or "70000" fails.
        /// </summary>
        private bool ParseCustomChargingTime(bool overrideDefault, string input, out ushort? chargingTime)
        {
            chargingTime = null;
            if (!overrideDefault)
            {
                return true;
            }
            if (String.IsNullOrEmpty(input))
            {
                return false;
            }
            if (UInt16.TryParse(input, out ushort parsed))
            {
                chargingTime = parsed;
                return true;

            }
            return false;
        }

        /// <summary>
        /// Empty means no device ID. Otherwise the regex needs exactly SystemIdFieldLength hex
        /// characters in either case, 16 given the 8-byte size, which decode to 8 bytes.
        /// </summary>
        private bool ParseLockSystemId(string input, out byte[] systemId)
        {
            systemId = null;
            if (String.IsNullOrEmpty(input))
            {
                return true;
            }

            Regex lockSystemIdRegex = new Regex("^[0-9a-fA-F]{" + (this.SystemIdFieldLength).ToString() + "}$", RegexOptions.Compiled);

            if (lockSystemIdRegex.IsMatch(input))
            {
                systemId = input.HexToByteArray().ToArray();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same rule as the device ID, but with KeyFieldLength: 32 hex characters decode to a
        /// 16-byte key. Empty leaves the key null.
        /// </summary>
        private bool ParseKey(string input, out byte[] key)
        {
            key = null;
            if (String.IsNullOrEmpty(input))
            {
                return true;
            }

            Regex lockKeyRegex = new Regex("^[0-9a-fA-F]{" + (this.KeyFieldLength).ToString() + "}$", RegexOptions.Compiled);

            if (lockKeyRegex.IsMatch(input))
            {
                key = input.HexToByteArray();
                return true;
            }
            return false;
        }

        #region CLEAR

        /// <summary>
        /// Resets the form to empty strings and removes all handle rows. The BLE selection and the
        /// hardware flags are left unchanged.
        /// </summary>
        private void ClearFields()
        {
            // Clear input fields
            Name = "";
            SystemId = "";
            Address = "";
            Latitude = "";
            Longitude = "";
            OfflineKey = "";
            OnlineKey = "";
            InstallationKey = "";
            OverrideChargingTime = false;
            CustomChargingTime = "";
            Barrels.Clear();
        }

        #endregion
    }
}
