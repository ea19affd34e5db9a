/*
 * Shows one access right and lets the user edit or delete it. On navigation, the id from the
 * parameters drives RefreshDataAsync, which fetches the DTO, keeps it in accessRightDto and copies
 * it into the bindable properties through UpdateFieldsFromDto. EditCommand enters edit mode,
 * AbortCommand restores the form from the kept DTO, and SaveCommand builds an UpdateAccessRightDto
 * from the properties, sends it, then reloads and navigates back. Save and refresh share one
 * cancellation source and both check IsBusy before starting. The setters keep the start and end
 * dates, and the daily start and end pickers, in order.
 */
using DraneTra.ClientLibrary;
using DraneTra.ClientLibrary.API.v0;
using DraneTra.ClientLibrary.API.v0.DTO.AccessRights;
using bLockManager.Data;
using bLockManager.Interfaces;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace bLockManager.ViewModels
{
    public class AccessRightDetailsViewModel : DetailsBaseViewModel
    {
        /// <summary>
        /// Last DTO loaded from the service, assigned only by RefreshDataAsync; abort rebuilds the
        /// form from it, so unsaved edits never reach it.
        /// </summary>
        private AccessRightDto accessRightDto;

        #region Private Properties

        /// <summary>
        /// Id of the shown access right, read from the navigation parameters; while it is null,
        /// save and delete do nothing and refresh fetches nothing.
        /// </summary>
        private int? accessRightId;
        private string userFirstName;
        private string userLastName;
        private string lockName;
        private string lockBarrel;
        private string name;
        private DateTime start;
        private DateTime end;
        private bool onMonday;
        private bool onTuesday;
        private bool onWednesday;
        private bool onThursday;
        private bool onFriday;
        private bool onSaturday;
        private bool onSunday;
        private uint offlineAvailability;
        private uint? selectedOfflineAvailability;
        private bool isDisabled;
        private ObservableCollection<uint> offlineAvailabilities;
        private bool customStartEndTime;
        private bool customWeekDays;
        /// <summary>
        /// Copies of the DTO's daily window; save does not read these but builds the window from
        /// the four hour and minute pickers.
        /// </summary>
        private TimeSpan? dayStartTime;
        private TimeSpan? dayEndTime;
        /// <summary>
        /// Picker values whose setters keep start strictly before end through UpdateStartEndTimes,
        /// which writes these fields directly so the setters are not re-entered.
        /// </summary>
        private int selectedStartHour;
        private int selectedStartMinute;
        private int selectedEndHour;
        private int selectedEndMinute;
        private ObservableCollection<int> hours;
        private ObservableCollection<int> minutes;

        private readonly IAccessRightsApi accessRightsApi;
        /// <summary>
        /// Source of the running save or refresh; ExecuteReturnCommand cancels through it, and both
        /// calls reset it to null in their finally blocks.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        #endregion Private Properties

        #region Public Properties

        public ICurrentUser currentUser { get; set; }

        public string UserFirstName
        {
            get => userFirstName;
            set => SetProperty(ref userFirstName, value);
        }

        public string UserLastName
        {
            get => userLastName;
            set => SetProperty(ref userLastName, value);
        }

        public string LockName
        {
            get => lockName;
            set => SetProperty(ref lockName, value);
        }

        public string LockBarrel
        {
            get => lockBarrel;
            set => SetProperty(ref lockBarrel, value);
        }

        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        public DateTime Start
        {
            get => start;
            set
            {
                // Moving Start past End drags End along, so moving Start two days beyond End
                // leaves both on the new value.
                if (SetProperty(ref start, value) && start > End)
                {
                    End = value;
                }
            }
        }

        public DateTime End
        {
            get => end;
            set
            {
                // An End earlier than start is reset to start by a second SetProperty, so
                // listeners see two changes, the last one carrying start.
                if (SetProperty(ref end, value) && end < start)
                {
                    SetProperty(ref end, start);
                }
            }
        }

        public bool OnMonday
        {
            get => onMonday;
            set => SetProperty(ref onMonday, value);
        }

        public bool OnTuesday
        {
            get => onTuesday;
            set => SetProperty(ref onTuesday, value);
        }

        public bool OnWednesday
        {
            get => onWednesday;
            set => SetProperty(ref onWednesday, value);
        }

        public bool OnThursday
        {
            get => onThursday;
            set => SetProperty(ref onThursday, value);
        }

        public bool OnFriday
        {
            get => onFriday;
            set => SetProperty(ref onFriday, value);
        }

        public bool OnSaturday
        {
            get => onSaturday;
            set => SetProperty(ref onSaturday, value);
        }

        public bool OnSunday
        {
            get => onSunday;
            set => SetProperty(ref onSunday, value);
        }

        public uint OfflineAvailability
        {
            get => offlineAvailability;
            set => SetProperty(ref offlineAvailability, value);
        }

        public bool IsDisabled
        {
            get => isDisabled;
            set => SetProperty(ref isDisabled, value);
        }

        /// <summary>
        /// Null when the loaded value is not in OfflineAvailabilities; a loaded 90, for example,
        /// gives null here, and save then sends the 90 kept in OfflineAvailability unchanged.
        /// </summary>
        public uint? SelectedOfflineAvailability
        {
            get => selectedOfflineAvailability;
            set => SetProperty(ref selectedOfflineAvailability, value);
        }

        public ObservableCollection<uint> OfflineAvailabilities
        {
            get
            {
                if (offlineAvailabilities == null)
                {
                    // Fixed short values come first, then whole hours; the list is built once on
                    // first read and reused by the Contains check in UpdateFieldsFromDto.
                    offlineAvailabilities = new ObservableCollection<uint>
                    {
                        0,
                        1,
                        5,
                        15,
                        30,
                        45
                    };

                    // Adds 1 to 99 hours in minutes. For example, hour = 2 gives 2 * 3600 / 60 =
                    // 120, and the last entry is 5940.
                    for (uint hour = 1; hour <= 99; hour++)
                    {
                        offlineAvailabilities.Add(hour * 3600 / 60);
                    }
                }

                return offlineAvailabilities;
            }
        }

        public bool CustomStartEndTime
        {
            get => customStartEndTime;
            set => SetProperty(ref customStartEndTime, value);
        }

        public TimeSpan? DayStartTime
        {
            get => dayStartTime;
            set => SetProperty(ref dayStartTime, value);
        }

        public TimeSpan? DayEndTime
        {
            get => dayEndTime;
            set => SetProperty(ref dayEndTime, value);
        }

        public int SelectedStartHour
        {
            get => selectedStartHour;
            set
            {
                // Hour changes check the order at once, while the minute setters below queue the
                // check on the main thread, so it runs after the current call returns.
                if (SetProperty(ref selectedStartHour, value))
                {
                    UpdateStartEndTimes(false);
                }
            }
        }

        public int SelectedStartMinute
        {
            get => selectedStartMinute;
            set
            {
                if (SetProperty(ref selectedStartMinute, value))
                {
                    Xamarin.Forms.Application.Current.Dispatcher.BeginInvokeOnMainThread(() =>
                    {
                        UpdateStartEndTimes(false);
                    });
                }
            }
        }

        public int SelectedEndHour
        {
            get => selectedEndHour;
            set
            {
                if (SetProperty(ref selectedEndHour, value))
                {
                    UpdateStartEndTimes(true);
                }
            }
        }

        public int SelectedEndMinute
        {
            get => selectedEndMinute;
            set
            {
                if (SetProperty(ref selectedEndMinute, value))
                {
                    Xamarin.Forms.Application.Current.Dispatcher.BeginInvokeOnMainThread(() =>
                    {
                        UpdateStartEndTimes(true);
                    });
                }
            }
        }

        /// <summary>
        /// Minutes since midnight; 13:45 gives 13 * 60 + 45 = 825, and UpdateStartEndTimes compares
        /// the start and end values.
        /// </summary>
        private int SelectedStartTime
        {
            get => (this.selectedStartHour * 60) + this.selectedStartMinute;
        }

        private int SelectedEndTime
        {
            get => (this.selectedEndHour * 60) + this.selectedEndMinute;
        }

        public ObservableCollection<int> Hours
        {
            get
            {
                // Picker sources 0 to 23 and, below, 0 to 59, each built once on first read.
                if (hours == null)
                {
                    hours = new ObservableCollection<int>();

                    for (var i = 0; i < 24; i++)
                    {
                        hours.Add(i);
                    }
                }

                return hours;
            }
        }

        public ObservableCollection<int> Minutes
        {
            get
            {
                if (minutes == null)
                {
                    minutes = new ObservableCollection<int>();

                    for (var i = 0; i < 60; i++)
                    {
                        minutes.Add(i);
                    }
                }

                return minutes;
            }
        }

        public bool CustomWeekDays
        {
            get => customWeekDays;
            set => SetProperty(ref customWeekDays, value);
        }

        #endregion Public Properties

        #region Command Properties

        private DelegateCommand deleteCommand;
        /// <summary>
        /// Each command is created on first read and cached in its backing field.
        /// </summary>
        public DelegateCommand DeleteCommand => deleteCommand ?? (deleteCommand = new DelegateCommand(ExecuteDeleteCommand));

        private DelegateCommand _editCommand;
        public DelegateCommand EditCommand => _editCommand ?? (_editCommand = new DelegateCommand(ExecuteEditCommand));

        private DelegateCommand _abortCommand;
        public DelegateCommand AbortCommand => _abortCommand ?? (_abortCommand = new DelegateCommand(ExecuteAbortCommand));

        private DelegateCommand _saveCommand;
        public DelegateCommand SaveCommand => _saveCommand ?? (_saveCommand = new DelegateCommand(ExecuteSaveCommand));

        private bool isRefreshing;

        private bool isSavingChanges;

        private bool isEdit;

        #endregion Command Properties

        #region Constructors

        public AccessRightDetailsViewModel(INavigationService navigationService, IPageDialogService dialogService, IAccessRightsApi accessRightsApi, ISynchronizationService synchronizationService) : base(navigationService, dialogService)
        {
            // Construction fails unless a synchronization service with a current user is given;
            // every API call takes its OrganisationId.
            currentUser = synchronizationService?.currentUser ?? throw new Exception("View model requires connected user");
            this.accessRightsApi = accessRightsApi ?? throw new ArgumentNullException(nameof(accessRightsApi));
        }

        #endregion Constructors

        #region Public Properties

        public bool IsEdit
        {
            get => isEdit;
            set
            {
                SetProperty(ref isEdit, value);
            }
        }

        public bool IsRefreshing
        {
            get => isRefreshing;
            protected set
            {
                // IsBusy is computed from this flag and IsSavingChanges, so it gets its own
                // notification here and in IsSavingChanges.
                if (SetProperty(ref isRefreshing, value))
                {
                    RaisePropertyChanged(nameof(IsBusy));
                }
            }
        }

        public bool IsSavingChanges
        {
            get => isSavingChanges;
            protected set
            {
                if (SetProperty(ref isSavingChanges, value))
                {
                    RaisePropertyChanged(nameof(IsBusy));
                }
            }
        }

        public bool IsBusy => IsRefreshing || IsSavingChanges;

        #endregion Public Properties

        #region Command Execution and supporting Methods

        /// <summary>
        /// Cancels whichever of save or refresh currently owns the source; refresh likewise catches
        /// the OperationCanceledException and returns without a dialog.
        /// </summary>
        protected void ExecuteReturnCommand()
        {
            cancellationTokenSource?.Cancel();
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Reads the id that AccessRightsPageViewModel.SelectCmd adds under the same key, then
            // loads while respecting the busy state.
            accessRightId = parameters.GetValue<int>("accessRightId");
            await RefreshDataAsync(false);
        }

        public void ExecuteEditCommand()
        {
            // Without the update privilege the command returns and IsEdit stays false.
            if (!currentUser.HasUpdateAccessRightPrivilege)
                return;

            IsEdit = true;
        }

        public void ExecuteAbortCommand()
        {
            // Drops unsaved edits by reloading every field from the last fetched DTO; if none was
            // loaded yet, the fields fall back to the defaults in UpdateFieldsFromDto.
            IsEdit = false;
            UpdateFieldsFromDto(accessRightDto);
        }

        public async void ExecuteDeleteCommand()
        {
            // Runs only when idle with an id and an organisation; nothing is sent unless the user
            // confirms, and the page goes back only after a successful delete.
            if (!IsBusy && accessRightId != null && currentUser?.OrganisationId != null)
            {
                var organisationId = currentUser?.OrganisationId ?? default;

                if (await DialogService.DisplayAlertAsync("Delete access right", "Are you sure you want to delete the access right?", "Yes", "No"))
                {
                    if ((await accessRightsApi.DeleteAccessRightAsync(organisationId, accessRightId.Value)).Succeeded)
                    {
                        await DialogService.DisplayAlertAsync("Success", "The access right was deleted successfully.", "OK");
                        await NavigationService.GoBackAsync();
                    }
                    else
                    {
                        await DialogService.DisplayAlertAsync("Error", "The object could not be deleted", "OK");
                    }
                }
            }
        }

        public async void ExecuteSaveCommand()
        {
            // async void wrapper that lets the command start the Task-returning save.
            await ExecuteSaveChangesCommand();
        }

        protected async Task ExecuteSaveChangesCommand()
        {
            // Saving is possible only in edit mode, when idle, and with a loaded id.
            if (!IsEdit || IsBusy || accessRightId == null)
                return;

            IsSavingChanges = true;
            // Set only on success; the reload, success dialog and navigation run in finally, after
            // the cancellation source and busy flag are cleared.
            var refreshData = false;
            // Saving sets the shared cancellation source. ExecuteReturnCommand cancels through it,
            // and an OperationCanceledException then ends the save quietly.
            cancellationTokenSource = new CancellationTokenSource();

            try
            {
                // Only the name is trimmed, before it is copied into the DTO.
                TrimInputFields();

                // The daily window is sent only when CustomStartEndTime is on, otherwise both
                // times are null; offline availability uses the picker selection or, with none
                // selected, the loaded value.
                var dto = new UpdateAccessRightDto
                {
                    Name = this.name,
                    OfflineAvailability = this.SelectedOfflineAvailability ?? this.offlineAvailability,
                    OnMonday = this.OnMonday,
                    OnTuesday = this.OnTuesday,
                    OnWednesday = this.OnWednesday,
                    OnThursday = this.OnThursday,
                    OnFriday = this.OnFriday,
                    OnSaturday = this.OnSaturday,
                    OnSunday = this.OnSunday,
                    Start = this.start,
                    // The end date runs to 23:59:59.999, as AccessRightAdd sends it.
                    End = new DateTime(end.Year, end.Month, end.Day, 23, 59, 59, 999),
                    DayStartTime = CustomStartEndTime ? new TimeSpan(SelectedStartHour, SelectedStartMinute, 0) : (TimeSpan?)null,
                    DayEndTime = CustomStartEndTime ? new TimeSpan(SelectedEndHour, SelectedEndMinute, 0) : (TimeSpan?)null
                };

                // call api

                var responseResult = await accessRightsApi.UpdateAccessRightAsync(currentUser.OrganisationId, accessRightId.Value, dto, cancellationTokenSource.Token);
                // A cancel that arrives as the request completes is still honoured here, before
                // any result is handled.
                cancellationTokenSource.Token.ThrowIfCancellationRequested();

                if (responseResult.Succeeded)
                {
                    refreshData = true;
                    // This return still runs finally, which performs the post-save steps.
                    return;
                }

                // default message
                var errorMessage = "An error occurred during the request";
                try
                {
                    // An exception from GetErrorMessage or a blank text keeps the default message.
                    errorMessage = Configuration.GetErrorMessage(responseResult);
                    if (string.IsNullOrWhiteSpace(errorMessage))
                        errorMessage = "An error occurred during the request";
                }
                catch { }

                // Forbidden gets its own dialog instead of the server message.
                if (responseResult.RequestError == RequestError.Forbidden)
                {
                    await DialogService.DisplayAlertAsync("Access denied", "You might be part of a group with no access to this function.", "OK");
                    return;
                }

                await DialogService.DisplayAlertAsync("Error", errorMessage, "OK");
            }
            catch (OperationCanceledException)
            {
                return;
            }
            finally
            {
                // Cleared before the reload, which creates its own source.
                cancellationTokenSource = null;
                IsSavingChanges = false;
                if (refreshData)
                {
                    // Passing true lets the reload run even while a refresh is still marked
                    // active.
                    await RefreshDataAsync(true);

                    IsEdit = false;
                    await DialogService.DisplayAlertAsync("Success", "The access right was modified successfully.", "OK");

                    await NavigationService.GoBackAsync();
                }
            }
        }

        /// <summary>
        /// Fetches the access right and copies it into the fields; on failure a dialog is shown and
        /// the fields keep their values. With a null id it only toggles IsRefreshing.
        /// </summary>
        private async Task RefreshDataAsync(bool ignoreBusyState = false)
        {

            if (IsBusy && !ignoreBusyState)
                return;

            IsRefreshing = true;
            cancellationTokenSource = new CancellationTokenSource();

            try
            {
                if (accessRightId != null)
                {
                    var responseResult = await accessRightsApi.GetAccessRightAsync(currentUser.OrganisationId, accessRightId.Value, cancellationTokenSource.Token);
                    cancellationTokenSource.Token.ThrowIfCancellationRequested();

                    if (responseResult.Succeeded)
                    {
                        accessRightDto = responseResult.Data;
                        UpdateFieldsFromDto(accessRightDto);
                        return;
                    }

                    if (responseResult.RequestError == RequestError.Forbidden)
                    {
                        await DialogService.DisplayAlertAsync("Access denied", "You might be part of a group with no access to this function.", "OK");
                        return;
                    }

                    await DialogService.DisplayAlertAsync("Error", "The required resources could not be loaded", "OK");
                }
            }
            catch (OperationCanceledException)
            {
                return;
            }
            finally
            {
                cancellationTokenSource = null;
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Moves the other picker so start stays one minute or more before end. With updateStart
        /// true, end 10:15 against start 10:30 gives start 10:14, and end 10:00 gives start 9:59.
        /// With updateStart false, start 14:59 against end 14:30 gives end 15:00. All four
        /// notifications are raised afterwards, because the fields are written directly.
        /// </summary>
        private void UpdateStartEndTimes(bool updateStart)
        {
            // return if end time is after start time
            if (SelectedEndTime > SelectedStartTime)
                return;

            try
            {
                // Start 23:59 is first pulled to 23:58 and end 0:00 pushed to 0:01, so the
                // computed hour stays within 0 to 23; end 0:00, for example, yields start 0:00 and
                // end 0:01.
                if (selectedStartHour == 23 && selectedStartMinute == 59)
                    selectedStartMinute = 58;

                if (selectedEndHour == 0 && selectedEndMinute == 0)
                    selectedEndMinute = 1;

                if (updateStart)
                {
                    selectedStartHour = selectedEndMinute != 0 ? selectedEndHour : selectedEndHour - 1;
                    selectedStartMinute = selectedStartHour != selectedEndHour ? 59 : selectedEndMinute - 1;
                }
                else
                {
                    selectedEndHour = selectedStartMinute != 59 ? selectedStartHour : selectedStartHour + 1;
                    selectedEndMinute = SelectedStartHour != selectedEndHour ? 00 : selectedStartMinute + 1;
                }
            }
            finally
            {
                RaisePropertyChanged(nameof(SelectedStartHour));
                RaisePropertyChanged(nameof(SelectedStartMinute));
                RaisePropertyChanged(nameof(SelectedEndHour));
                RaisePropertyChanged(nameof(SelectedEndMinute));
            }
        }

        /// <summary>
        /// A null value yields empty texts, false flags, and start and end at the current time.
        /// Start is assigned before End so the Start setter's drag cannot clamp the loaded End
        /// against the old start.
        /// </summary>
        private void UpdateFieldsFromDto(AccessRightDto value)
        {
            UserFirstName = value?.User?.FirstName ?? "";
            UserLastName = value?.User?.LastName ?? "";
            Name = value?.Name ?? "";
            LockName = value?.LockBarrel?.Lock?.Name ?? "";
            // Index is shown one-based; Index 0 with description "Front" shows "Front (1)".
            LockBarrel = value?.LockBarrel != null ? $"{value?.LockBarrel?.Description ?? ""} ({value.LockBarrel.Index + 1})" : "";
            OfflineAvailability = value?.OfflineAvailability ?? 0;
            // Matches against the picker list: 120 selects the two-hour entry, while 90 leaves the
            // selection null.
            SelectedOfflineAvailability = OfflineAvailabilities.Contains(OfflineAvailability) ? OfflineAvailability : (uint?)null;
            IsDisabled = value?.IsDisabled ?? false;
            Start = value?.Start ?? DateTime.Now;
            End = value?.End ?? DateTime.Now;
            OnMonday = value?.OnMonday ?? false;
            OnTuesday = value?.OnTuesday ?? false;
            OnWednesday = value?.OnWednesday ?? false;
            OnThursday = value?.OnThursday ?? false;
            OnFriday = value?.OnFriday ?? false;
            OnSaturday = value?.OnSaturday ?? false;
            OnSunday = value?.OnSunday ?? false;
            // The weekday restriction counts as on when any day is set.
            CustomWeekDays = OnMonday || OnTuesday || OnWednesday || OnThursday || OnFriday || OnSaturday || OnSunday;
            CustomStartEndTime = false;
            DayStartTime = value?.DayStartTime;
            DayEndTime = value?.DayEndTime;
            // Missing times default the pickers to 0:00 and 23:59, and either time present turns
            // CustomStartEndTime on. Setting the start pickers runs their order checks while the
            // end pickers may still hold old values; the end assignments below then overwrite
            // them.
            if (value?.DayStartTime is TimeSpan dayStartTimeValue)
            {
                SelectedStartHour = dayStartTimeValue.Hours;
                SelectedStartMinute = dayStartTimeValue.Minutes;
                CustomStartEndTime = true;
            }
            else
            {
                SelectedStartHour = 0;
                SelectedStartMinute = 0;
            }
            if (value?.DayEndTime is TimeSpan dayEndTimeValue)
            {
                SelectedEndHour = dayEndTimeValue.Hours;
                SelectedEndMinute = dayEndTimeValue.Minutes;
                CustomStartEndTime = true;
            }
            else
            {
                SelectedEndHour = 23;
                SelectedEndMinute = 59;
            }

            // Change Tracking Info

            try
            {
                // Exceptions from the change-tracking update are swallowed, leaving the fields
                // already set above in place.
                UpdateChangeTrackingData(
                    value?.CreatedBy,
                    value?.CreatedOnUtc,
                    value?.UpdatedBy,
                    value?.UpdatedOnUtc
                );
            }
            catch { }
        }

        #endregion Command Execution and supporting Methods

        private void TrimInputFields()
        {
            name = name.SecureTrim();
        }
    }
}
