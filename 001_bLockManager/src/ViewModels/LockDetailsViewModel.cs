/*
 * Loads one lock from the locks API, shows its fields as editable text and sends the edited values
 * back as an update, or deletes the lock. Navigation supplies the lock id, and RefreshDataAsync
 * fetches the lock and copies it into the bound properties through UpdateFieldsFromDto. Edit mode
 * unlocks the fields and the barrel add and delete commands. Save trims the text, parses it into
 * typed values, collects every parse error into one dialog and only then builds an UpdateLockDto.
 * The IsBusy flag, derived from the refresh and save flags, keeps refresh, save, delete and barrel
 * edits from overlapping.
 */
using bLockManager.Data;
using bLockManager.Interfaces;
using DraneTra.ClientLibrary;
using DraneTra.ClientLibrary.API.v0;
using DraneTra.ClientLibrary.API.v0.DTO;
using DraneTra.ClientLibrary.API.v0.DTO.Locks;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace bLockManager.ViewModels
{
    /// <summary>
    /// View model that contains a single lock data and enables edit or delete actions.
    /// </summary>
    public class LockDetailsViewModel : DetailsBaseViewModel
    {
        /// <summary>
        /// Taken from the synchronization service in the constructor; its OrganisationId scopes
        /// every API call and its privilege flags gate editing.
        /// </summary>
        public ICurrentUser currentUser { get; set; }

        /// <summary>
        /// 16 hex characters encode 8 bytes and 32 encode 16 bytes, the same widths the regexes in
        /// ParseLockSystemId and ParseKey demand.
        /// </summary>
        public int SystemIdFieldLength { get; } = 16; // number of hex characters
        public int KeyFieldLength { get; } = 32; // number of hex characters

        /// <summary>
        /// These properties hold raw text so the view can bind to them; conversion to numbers and
        /// byte arrays happens only on save.
        /// </summary>
        public string SystemId { get { return systemId; } set { SetProperty(ref systemId, value); } }
        public string Name { get { return name; } set { SetProperty(ref name, value); } }
        public string Address { get { return address; } set { SetProperty(ref address, value); } }
        public string Latitude { get { return latitude; } set { SetProperty(ref latitude, value); } }
        public string Longitude { get { return longitude; } set { SetProperty(ref longitude, value); } }
        public string OfflineKey { get { return offlineKey; } set { SetProperty(ref offlineKey, value); } }
        public string OnlineKey { get { return onlineKey; } set { SetProperty(ref onlineKey, value); } }
        public string InstallationKey { get { return installationKey; } set { SetProperty(ref installationKey, value); } }

        /// <summary>
        /// Rebuilt from the DTO on every load or abort, changed by the add and delete commands, and
        /// mapped one-to-one into the update request on save.
        /// </summary>
        public ObservableCollection<LockDetailsBarrel> Barrels { get; set; } = new ObservableCollection<LockDetailsBarrel>();

        /// <summary>
        /// When false, CustomChargingTime is ignored and null is sent; when true, the text must
        /// parse as a ushort.
        /// </summary>
        public bool OverrideChargingTime { get { return overrideChargingTime; } set { SetProperty(ref overrideChargingTime, value); } }
        public string CustomChargingTime { get { return customChargingTime; } set { SetProperty(ref customChargingTime, value); } }

        /// <summary>
        /// Copied once in the constructor; these plain properties raise no change notification if
        /// set later.
        /// </summary>
        public bool HasEditPrivilege { get; set; } = false;
        public bool HasViewKeysPrivilege { get; set; } = false;
        public bool HasEditKeysPrivilege { get; set; } = false;

        public bool IsEdit { get { return isEdit; } set { SetProperty(ref isEdit, value); } }
        /// <summary>
        /// IsBusy is computed, so its change is raised here, and only when the stored flag actually
        /// changed.
        /// </summary>
        public bool IsRefreshing { get { return isRefreshing; } protected set { if (SetProperty(ref isRefreshing, value)) RaisePropertyChanged(nameof(IsBusy)); } }
        public bool IsSavingChanges { get { return isSavingChanges; } protected set { if (SetProperty(ref isSavingChanges, value)) RaisePropertyChanged(nameof(IsBusy)); } }

        public bool IsBusy { get { return IsRefreshing || IsSavingChanges; } }

        /// <summary>
        /// CanEditKeys requires both privileges, the same combination passed as parseKeys when
        /// saving.
        /// </summary>
        public bool ShowKeys { get { return HasViewKeysPrivilege; } }
        public bool CanEditKeys { get { return HasViewKeysPrivilege && HasEditKeysPrivilege; } }

        public bool ConfigureHardwareOnAdd { get { return configureHardwareOnAdd; } set { SetProperty(ref configureHardwareOnAdd, value); } }

        /// <summary>
        /// Each command is created on first access and then reused.
        /// </summary>
        public DelegateCommand AddHandle { get => addHandle ?? (addHandle = new DelegateCommand(ExecuteAddHandleCommand)); }
        public DelegateCommand<LockDetailsBarrel> DeleteLockBarrelCommand { get => deleteLockBarrelCommand ?? (deleteLockBarrelCommand = new DelegateCommand<LockDetailsBarrel>(ExecuteDeleteLockBarrelCommand)); }
        public DelegateCommand DeleteCommand { get => deleteCommand ?? (deleteCommand = new DelegateCommand(ExecuteDeleteCommand)); }
        public DelegateCommand EditCommand { get => _editCommand ?? (_editCommand = new DelegateCommand(ExecuteEditCommand)); }
        public DelegateCommand AbortCommand { get => _abortCommand ?? (_abortCommand = new DelegateCommand(ExecuteAbortCommand)); }
        public DelegateCommand SaveCommand { get => _saveCommand ?? (_saveCommand = new DelegateCommand(ExecuteSaveCommand)); }
        public DelegateCommand SetCurrentLocation { get => _setCurrentLocation ?? (_setCurrentLocation = new DelegateCommand(ExecuteCurrentLocationCommand)); }


        /// <summary>
        /// Layout heights derive from the barrel count: 100 per barrel when viewing, 135 per barrel
        /// plus 40 when editing, so 3 barrels give 300 and 445.
        /// </summary>
        public int Height { get { return height; } set { SetProperty(ref height, value); } }

        public int EditHeight { get { return editHeight; } set { SetProperty(ref editHeight, value); } }

        /// <summary>
        /// Matches keys such as "LockBarrels[2].Description", capturing the index digits in group 1
        /// and the property name in group 2.
        /// </summary>
        private readonly Regex LockBarrelPropertyNameKeyRegex = new Regex(@"LockBarrels\[(\d+)\]\.(.+)", RegexOptions.Compiled);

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

        private readonly ILocksApi locksApi;

        /// <summary>
        /// Last successfully loaded lock; abort restores the fields from it.
        /// </summary>
        private LockDto lockDto;
        /// <summary>
        /// Set on navigation; refresh, save and delete all do nothing while it has no value.
        /// </summary>
        private int? lockId;

        /// <summary>
        /// A new source is created for each refresh or save and cleared in its finally block.
        /// </summary>
        private System.Threading.CancellationTokenSource cancellationTokenSource;

        private bool isEdit = false;
        public bool IsMapClicked = false;

        private bool isRefreshing = false;
        private bool isSavingChanges = false;

        /// <summary>
        /// Built by ParseInputsAndShowErrors as one bullet line per failed check and reset at the
        /// start of each parse.
        /// </summary>
        private string parseErrors = "";

        private DelegateCommand addHandle;
        private DelegateCommand<LockDetailsBarrel> deleteLockBarrelCommand;
        private DelegateCommand deleteCommand;
        private DelegateCommand _editCommand;
        private DelegateCommand _abortCommand;
        private DelegateCommand _saveCommand;
        private DelegateCommand _setCurrentLocation;

        private int height = 100;

        private int editHeight = 100;


        /// <summary>
        /// Throws when there is no synchronization service or it has no current user, so every
        /// later use of currentUser can assume a value.
        /// </summary>
        public LockDetailsViewModel(INavigationService navigationService, IPageDialogService dialogService, ILocksApi locksApi, ISynchronizationService synchronizationService) : base(navigationService, dialogService)
        {

            currentUser = synchronizationService?.currentUser ?? throw new Exception("View model requires connected user");

            this.locksApi = locksApi ?? throw new ArgumentNullException(nameof(locksApi));

            HasEditPrivilege = currentUser.HasUpdateLockPrivilege;
            HasViewKeysPrivilege = currentUser.HasViewLockKeysPrivilege;
            HasEditKeysPrivilege = currentUser.HasUpdateLockKeysPrivilege;
        }

        /// <summary>
        /// Reads the lock id passed by the navigating page, then loads that lock.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            lockId = parameters.GetValue<int>("lockId");
            await this.RefreshDataAsync();
        }

        /// <summary>
        /// Asks for confirmation and, after a successful delete, navigates back; a failed delete
        /// only shows an error and leaves the page open.
        /// </summary>
        public async void ExecuteDeleteCommand()
        {
            // The type pattern succeeds only when OrganisationId holds an int, giving the value
            // used in the call.
            if (IsBusy || !lockId.HasValue || !(currentUser?.OrganisationId is int organisationId)) return;

            if (await DialogService.DisplayAlertAsync("Delete lock", "Are you sure you want to delete the lock?", "Yes", "No"))
            {
                var result = await this.locksApi.DeleteLockAsync(organisationId, lockId.Value);
                if (result.Succeeded)
                {
                    await DialogService.DisplayAlertAsync("Success", "The lock was deleted successfully.", "OK");
                    await NavigationService.GoBackAsync();
                }
                else
                {
                    await DialogService.DisplayAlertAsync("Error", "The object could not be deleted", "OK");
                }
            }
        }

        /// <summary>
        /// Reads the privilege from the current user at call time rather than from
        /// HasEditPrivilege.
        /// </summary>
        public void ExecuteEditCommand()
        {
            if (!currentUser.HasUpdateLockPrivilege) return;

            // start editing
            IsEdit = true;
        }
        /// <summary>
        /// Rebuilds every field and the barrel list from lockDto, discarding text and barrel edits;
        /// with no loaded lock the fields reset to empty strings.
        /// </summary>
        public void ExecuteAbortCommand()
        {
            // discard changes
            IsEdit = false;
            UpdateFieldsFromDto(lockDto);
        }

        /// <summary>
        /// Lets the parameterless command start the Task-returning save.
        /// </summary>
        public async void ExecuteSaveCommand()
        {
            await ExecuteSaveChangesCommand();
        }


        /// <summary>
        /// Uses the last cached location rather than requesting a new fix, so the result can be
        /// missing or old.
        /// </summary>
        public async void ExecuteCurrentLocationCommand()
        {
            var location = await Geolocation.GetLastKnownLocationAsync();

            if (location != null)
            {
                // ToString uses the current culture, as does double.TryParse in ParseCoordinate,
                // so the text parses back on save.
                Latitude = location.Latitude.ToString();
                Longitude = location.Longitude.ToString();
                await DialogService.DisplayAlertAsync("Position was set", "The lock position was set to the current location. Please use the map to check the location and adjust it if necessary.", "OK");
            }
            else
            {
                await DialogService.DisplayAlertAsync("Location not found", "Location could not be determined. Please check location settings.", "Retry");
            }
        }


        /// <summary>
        /// Keys are requested only when the user may view them; on success the DTO is stored and
        /// copied into the fields, and a forbidden result gets its own message. Without a lock id
        /// the busy flag is still set and cleared, and nothing is fetched.
        /// </summary>
        private async Task RefreshDataAsync()
        {
            if (IsBusy) return;

            IsRefreshing = true;

            cancellationTokenSource = new CancellationTokenSource();

            try
            {
                if (lockId.HasValue)
                {
                    var result = await locksApi.GetLockAsync(currentUser.OrganisationId, lockId.Value, HasViewKeysPrivilege, cancellationTokenSource.Token);
                    // Checks the token after the await so the result is not applied once
                    // cancellation was requested.
                    cancellationTokenSource.Token.ThrowIfCancellationRequested();

                    if (result.Succeeded)
                    {
                        lockDto = result.Data;
                        UpdateFieldsFromDto(lockDto);
                    }
                    else if (result.RequestError == RequestError.Forbidden)
                    {
                        await DialogService.DisplayAlertAsync("Access denied", "You might be part of a group with no access to this function.", "OK");
                    }
                    else
                    {
                        await DialogService.DisplayAlertAsync("Error", "The required resources could not be loaded", "OK");
                    }
                }
            }
            catch (TaskCanceledException)
            {
                return;
            }
            finally
            {
                // Runs on every exit path, so the busy flag cannot stay set after an error or
                // early return.
                cancellationTokenSource = null;
                IsRefreshing = false;
            }
        }


        /// <summary>
        /// Saving needs edit mode, no other operation running and a known lock id; it trims,
        /// validates, builds the request and navigates back on success.
        /// </summary>
        protected async Task ExecuteSaveChangesCommand()
        {
            if (!IsEdit || IsBusy || !lockId.HasValue) return;

            IsSavingChanges = true;

            cancellationTokenSource = new CancellationTokenSource();

            try
            {
                // Trimming writes back into the bound properties, so the user sees the trimmed
                // text and parsing works on it.
                TrimInputFields();

                // Without both key privileges the key outputs stay null and the same flag tells
                // the API not to update keys.
                var inputsValid = ParseInputsAndShowErrors(HasViewKeysPrivilege && HasEditKeysPrivilege, out var name, out var address, out var latitude, out var longitude, out var customChargingTime, out var onlineKey, out var offlineKey, out var installationKey);

                if (!inputsValid)
                {
                    // parseErrors starts with a line break and bullet, so a lone latitude error
                    // shows as the heading followed by an empty line and "• Latitude".
                    await DialogService.DisplayAlertAsync("Error", "Please check the following entries: " + "\r\n" + parseErrors, "OK");
                    return;
                }

                // Barrels added in this session carry a null LockBarrelId; each opening time comes
                // from the barrel's CustomOpeningTimeValue.
                var changes = new UpdateLockDto
                {
                    Name = name,
                    Address = address,
                    Latitude = latitude,
                    Longitude = longitude,
                    CustomChargingTime = customChargingTime,
                    OnlineKey = onlineKey,
                    OfflineKey = offlineKey,
                    InstallationKey = installationKey,
                    LockBarrels = Barrels.Select(x => new UpdateLockDto.LockBarrelDto { LockBarrelId = x.LockBarrelId, Index = x.Index, Description = x.Description, CustomOpeningTime = x.CustomOpeningTimeValue }).ToList()
                };

                var result = await locksApi.UpdateLockAsync(currentUser.OrganisationId, lockId.Value, changes, HasViewKeysPrivilege && HasEditKeysPrivilege, cancellationTokenSource.Token);
                cancellationTokenSource.Token.ThrowIfCancellationRequested();

                if (result.Succeeded)
                {
                    await DialogService.DisplayAlertAsync("Success", "The lock was modified successfully.", "OK");
                    await NavigationService.GoBackAsync();
                }
                else
                {
                    // Default text used when GetErrorMessage throws or returns blank text.
                    string message = "An error occurred during the request";
                    try
                    {
                        message = Configuration.GetErrorMessage(result);
                        if (string.IsNullOrWhiteSpace(message)) message = "An error occurred during the request";
                    }
                    catch
                    {
                    }

                    // A forbidden result gets the access message instead of the extracted error
                    // text.
                    if (result.RequestError == RequestError.Forbidden)
                    {
                        await DialogService.DisplayAlertAsync("Access denied", "You might be part of a group with no access to this function.", "OK");
                    }
                    else
                        await DialogService.DisplayAlertAsync("Error", message, "OK");
                }
            }
            catch (TaskCanceledException)
            {
                return;
            }
            finally
            {
                cancellationTokenSource = null;
                IsSavingChanges = false;
            }
        }


        /// <summary>
        /// Barrels loaded from the server, which have an id, need confirmation before removal; new
        /// barrels are removed at once. Removal changes only the local list until save.
        /// </summary>
        private async void ExecuteDeleteLockBarrelCommand(LockDetailsBarrel barrel)
        {
            // check operation context
            if (!isEdit || IsBusy || barrel == null) return;

            // request confirmation for deleting an existing barrel
            if (barrel.LockBarrelId != null)
            {
                if (!await DialogService.DisplayAlertAsync("Delete lock handle", "Are you sure you want to delete the lock handle?", "Yes", "No")) return;
            }

            this.Barrels.Remove(barrel);

            // Example: removing one of three barrels leaves two, giving 135 * 2 + 40 = 310.
            EditHeight = 135 * Barrels.Count + 40;
        }

        public void ExecuteAddHandleCommand()
        {
            // check operation context
            if (!isEdit || IsBusy) return;
            // The list holds at most 8 barrels.
            if (this.Barrels.Count == 8) return;

            // The first barrel gets index 0; later ones get the highest existing index plus one,
            // capped at 15, so indices 0 and 2 give 3.
            this.Barrels.Add(new LockDetailsBarrel
            {
                Index = Barrels.Count == 0 ? (byte)0 : (byte)Math.Min(15, Barrels.Select(x => x.Index).Max() + 1)
            }
            );

            EditHeight = 135 * Barrels.Count + 40;
        }



        /// <summary>
        /// Each field passes through SecureTrim, and each barrel trims its own fields.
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
        /// Every check runs even after a failure, so the dialog lists all bad entries at once;
        /// empty name and address become null.
        /// </summary>
        private bool ParseInputsAndShowErrors(bool parseKeys, out string name, out string address, out double? latitude, out double? longitude, out ushort? customChargingTime, out byte[] onlineKey, out byte[] offlineKey, out byte[] installationKey)
        {
            var parsingErrors = false;
            parseErrors = string.Empty;

            name = string.IsNullOrEmpty(Name) ? null : Name;
            address = string.IsNullOrEmpty(Address) ? null : Address;

            if (!ParseCoordinate(Latitude, out latitude))
            {
                parseErrors += "\r\n• " + string.Join("\r\n• ", "Latitude");
                parsingErrors = true;
            }
            if (!ParseCoordinate(Longitude, out longitude))
            {
                parseErrors += "\r\n• " + string.Join("\r\n• ", "Longitude");
                parsingErrors = true;
            }
            if (!ParseCustomChargingTime(OverrideChargingTime, CustomChargingTime, out customChargingTime))
            {
                parseErrors += "\r\n• " + string.Join("\r\n• ", "Charing time");
                parsingErrors = true;
            }

            // Without key rights, all three key outputs are null.
            if (parseKeys)
            {
                if (!ParseKey(OfflineKey, out offlineKey))
                {
                    parseErrors += "\r\n• " + string.Join("\r\n• ", "Device Key (hex values, length: 32)");
                    parsingErrors = true;
                }

                // The OnlineKey field is not parsed; the online key sent is the parsed offline
                // key.
                onlineKey = offlineKey;

                if (!ParseKey(InstallationKey, out installationKey))
                {
                    parseErrors += "\r\n• " + string.Join("\r\n• ", "Installation Key (hex values, length: 32)");
                    parsingErrors = true;
                }
            }
            else
            {
                offlineKey = null;
                onlineKey = null;
                installationKey = null;
            }
            // Barrel values are only checked here; the request reads them from each barrel's
            // CustomOpeningTimeValue.
            if (!ValidateLockBarrelInputs())
            {
                parseErrors += "\r\n• " + string.Join("\r\n• ", "Opening time");
                parsingErrors = true;
            }

            return parsingErrors == false;
        }

        /// <summary>
        /// Only barrels with an overridden opening time are checked, and their text must fit a
        /// byte, 0 to 255, so "300" fails.
        /// </summary>
        private bool ValidateLockBarrelInputs()
        {
            var inputError = false;
            foreach (var barrel in Barrels)
            {
                if (barrel.OverrideOpeningTime)
                {
                    if (!byte.TryParse(barrel.CustomOpeningTime, out var openingTime)) inputError = true;
                }
            }
            return inputError == false;
        }

        /// <summary>
        /// Empty input is valid and yields null; anything else must parse as a double in the
        /// current culture.
        /// </summary>
        private static bool ParseCoordinate(string input, out double? coordinate)
        {
            coordinate = null;

            if (string.IsNullOrEmpty(input)) // allowed to be empty
                return true;

            input = input.SecureTrim();

            if (double.TryParse(input, out var parsed))
            {
                coordinate = parsed;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Without an override the result is null and valid; with one, the text must be a ushort in
        /// 0 to 65535, so "70000" or "-1" fail.
        /// </summary>
        private static bool ParseCustomChargingTime(bool overrideDefault, string input, out ushort? chargingTime)
        {
            chargingTime = null;

            if (!overrideDefault) // uses default, that's fine
                return true;

            if (string.IsNullOrEmpty(input)) // can't be both override and empty
                return false;

            if (ushort.TryParse(input, out var parsed)) // must be ushort if it has a value
            {
                chargingTime = parsed;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Empty input yields null and succeeds; otherwise exactly 16 hex characters are required,
        /// converted into 8 bytes.
        /// </summary>
        private static bool ParseLockSystemId(string input, out byte[] systemId)
        {
            systemId = null;

            if (string.IsNullOrEmpty(input))
                return true;

            var hexRegex = new Regex("^[0-9a-fA-F]{16}$", RegexOptions.Compiled);
            if (hexRegex.IsMatch(input))
            {
                systemId = input.HexToByteArray().ToArray();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Empty input yields a null key and succeeds; otherwise exactly 32 hex characters are
        /// required, giving 16 bytes.
        /// </summary>
        private static bool ParseKey(string input, out byte[] key)
        {
            key = null;

            if (string.IsNullOrEmpty(input))
                return true;

            // The anchors reject longer or shorter strings, so 31 or 33 characters fail.
            var hexRegex = new Regex("^[0-9a-fA-F]{32}$", RegexOptions.Compiled);
            if (hexRegex.IsMatch(input))
            {
                key = input.HexToByteArray();

                return true;
            }

            return false;
        }


        /// <summary>
        /// Byte arrays become hex text without separators: BitConverter gives "0A-1B" and removing
        /// dashes gives "0A1B", the form ParseKey accepts back.
        /// </summary>
        private void UpdateFieldsFromDto(LockDto value)
        {
            SystemId = value == null ? "" : BitConverter.ToString(value?.SystemId).Replace("-", "");
            Name = value?.Name ?? "";
            Address = value?.Address ?? "";
            Latitude = value?.Latitude?.ToString() ?? "";
            Longitude = value?.Longitude?.ToString() ?? "";

            OfflineKey = value?.OfflineKey == null ? "" : BitConverter.ToString(value?.OfflineKey).Replace("-", "");
            OnlineKey = value?.OnlineKey == null ? "" : BitConverter.ToString(value?.OnlineKey).Replace("-", "");
            InstallationKey = value?.InstallationKey == null ? "" : BitConverter.ToString(value?.InstallationKey).Replace("-", "");

            // Checkbox state follows whether the lock has a stored charging time.
            OverrideChargingTime = value?.CustomChargingTime != null;
            CustomChargingTime = value?.CustomChargingTime?.ToString() ?? "";

            // Failures while filling creation and update metadata are swallowed so the rest of the
            // fields still load.
            try
            {
                UpdateChangeTrackingData(value?.CreatedBy, value?.CreatedOnUtc, value?.UpdatedBy, value?.UpdatedOnUtc);
            }
            catch
            {
                //ignore own metadata
            }


            // The list is cleared and refilled ordered by index; each override flag follows
            // whether the barrel has a stored opening time.
            this.Barrels.Clear();
            if (value?.LockBarrels != null)
            {
                foreach (var dto in value.LockBarrels.OrderBy(x => x.Index).ToList())
                {
                    this.Barrels.Add(new LockDetailsBarrel
                    {
                        LockBarrelId = dto.LockBarrelId,
                        Index = dto.Index,
                        Description = dto.Description,
                        OverrideOpeningTime = dto.CustomOpeningTime != null,
                        CustomOpeningTime = dto.CustomOpeningTime?.ToString() ?? ""
                    }
                    );
                }
            }
            // Heights follow the new barrel count, for example 2 barrels give 200 and 310.
            Height = 100 * Barrels.Count;
            EditHeight = 135 * Barrels.Count + 40;
        }
    }
}
