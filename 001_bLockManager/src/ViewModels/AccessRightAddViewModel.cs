/*
 * Drives a form that creates access rights for chosen users on chosen lock barrels. Each
 * navigation to the page loads every user and lock of the current user's organisation into Users
 * and LockList. Popup dialogs edit those collections, and their returned IsSelected flags are
 * copied into selectedUsers and selectedLockBarrels. Date, weekday, offline-availability and
 * time-of-day fields are bound properties whose setters keep the start before the end. The create
 * command checks that both selections are non-empty, builds one entry per user and barrel pair,
 * sends them in a single request and goes back on success, while IsRefreshing and IsSavingChanges
 * together form IsBusy to block overlapping requests.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Prism.Commands;
using Xamarin.Forms;
using Prism.Navigation;
using Prism.Services;
using bLockManager.Data;
using bLockManager.Interfaces;
using DraneTra.ClientLibrary.API.v0;
using DraneTra.ClientLibrary.API.v0.DTO.Users;
using Prism.Services.Dialogs;
using Microsoft.AspNetCore.SignalR.Client;
using API = DraneTra.ClientLibrary.API.v0;

namespace bLockManager.ViewModels
{
    /// <summary>
    /// Prism view model; the commands and bound properties below are its whole interface to the
    /// page.
    /// </summary>
    public class AccessRightAddViewModel : ViewModelBase
    {
        /// <summary>
        /// Both flags feed IsBusy, so setting either one also raises a change for IsBusy.
        /// </summary>
        private bool isRefreshing;
        private bool isSavingChanges;

        private string name;
        private DateTime start;
        private DateTime end;

        /// <summary>
        /// Holds one of the values from OfflineAvailabilities, starts at 0, and is sent unchanged
        /// in every created entry.
        /// </summary>
        private uint selectedOfflineAvailability;
        private ObservableCollection<uint> offlineAvailabilities;

        /// <summary>
        /// When false, ParseInputs sends null day start and end times, and the hour and minute
        /// pickers are ignored.
        /// </summary>
        private bool customStartEndTime;
        private bool onMonday = true;
        private bool onTuesday = true;
        private bool onWednesday = true;
        private bool onThursday = true;
        private bool onFriday = true;
        private bool onSaturday = true;
        private bool onSunday = true;
        private bool customWeekDays;

        /// <summary>
        /// Defaults give a 08:00 to 17:00 window; ClearFields restores the same values.
        /// </summary>
        private int selectedStartHour = 8;
        private int selectedStartMinute;
        private int selectedEndHour = 17;
        private int selectedEndMinute;

        private ObservableCollection<int> hours;
        private ObservableCollection<int> minutes;

        /// <summary>
        /// Supplies the OrganisationId used by every API call in this view model.
        /// </summary>
        public ICurrentUser currentUser { get; set; }

        // Init Services
        readonly API.IAccessRightsApi accessRightsApi;
        readonly API.ILocksApi locksApi;
        readonly API.IUsersApi usersApi;

        Prism.Services.Dialogs.IDialogService PopupDialogService;

        /// <summary>
        /// A new source is created for each load or save, and the field is set back to null in that
        /// request's finally block.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// This collection is handed to the user dialog and then replaced by the collection the
        /// dialog returns, so bindings follow the returned instance.
        /// </summary>
        public ObservableCollection<SelectableUser> Users { get; set; } = new ObservableCollection<SelectableUser>();
        /// <summary>
        /// Derived from the IsSelected flags of Users each time the user dialog closes with a
        /// result; ExecuteCreateCommand reads only this list.
        /// </summary>
        List<UserDto> selectedUsers = new List<UserDto>();

        /// <summary>
        /// Passed to the lock dialog together with LockList and cleared on refresh and in
        /// ClearFields.
        /// </summary>
        public ObservableCollection<TreeViewItemBase> Locks { get; } = new ObservableCollection<TreeViewItemBase>();
        /// <summary>
        /// Holds one grouping per lock with at least one barrel, built by AddLock; the lock dialog
        /// reads and returns it.
        /// </summary>
        ObservableCollection<Grouping<SelectableLock, SelectableLockBarrel>> LockList { get; set; } = new ObservableCollection<Grouping<SelectableLock, SelectableLockBarrel>>();
        /// <summary>
        /// Rebuilt from every selected barrel in LockList when the lock dialog closes with a
        /// result; ExecuteCreateCommand reads only this list.
        /// </summary>
        List<DraneTra.ClientLibrary.API.v0.DTO.Locks.LockDto.LockBarrelDto> selectedLockBarrels = new List<DraneTra.ClientLibrary.API.v0.DTO.Locks.LockDto.LockBarrelDto>();

        /// <summary>
        /// Throws if the synchronization service is null or has no current user, and throws
        /// ArgumentNullException for any missing API; popupDialogService is stored without a check.
        /// </summary>
        public AccessRightAddViewModel(INavigationService navigationService, IPageDialogService dialogService, IDialogService popupDialogService, API.IUsersApi usersApi, API.ILocksApi locksApi, API.IAccessRightsApi accessRightsApi, ISynchronizationService synchronizationService)
            : base(navigationService, dialogService)
        {
            currentUser = synchronizationService?.currentUser ?? throw new Exception("View model requires connected user");

            this.accessRightsApi = accessRightsApi ?? throw new ArgumentNullException(nameof(accessRightsApi));
            this.usersApi = usersApi ?? throw new ArgumentNullException(nameof(usersApi));
            this.locksApi = locksApi ?? throw new ArgumentNullException(nameof(locksApi));

            this.PopupDialogService = popupDialogService;

            // Start is set before End so the End setter compares against the new start.
            Start = DateTime.UtcNow;
            End = DateTime.UtcNow;
        }

        /// <summary>
        /// Any exception from ClearFields is swallowed, so teardown always completes.
        /// </summary>
        public override void Destroy()
        {
            try
            {
                ClearFields();
            }
            catch { }
        }

        // Indicator for Refresh
        public bool IsRefreshing
        {
            get => isRefreshing;
            set => SetProperty(ref isRefreshing, value, () => RaisePropertyChanged(nameof(IsBusy)));
        }

        // Indicator for Saving Changes
        public bool IsSavingChanges
        {
            get => isSavingChanges;
            set => SetProperty(ref isSavingChanges, value, () => RaisePropertyChanged(nameof(IsBusy)));
        }

        /// <summary>
        /// Computed from the two flags; their setters raise its change notification because it has
        /// no backing field.
        /// </summary>
        public bool IsBusy => IsRefreshing || IsSavingChanges;

        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        /// <summary>
        /// If the new start is later than End, End is moved to the same value, e.g. End 3 May and
        /// Start set to 5 May gives End 5 May.
        /// </summary>
        public DateTime Start
        {
            get => start;
            set => SetProperty(ref start, value, () =>
            {
                if (start > End)
                    End = value;
            });
        }

        /// <summary>
        /// A value earlier than start is overwritten with start through a second SetProperty, e.g.
        /// Start 5 May and End set to 1 May leaves End at 5 May.
        /// </summary>
        public DateTime End
        {
            get => end;
            set => SetProperty(ref end, value, () =>
            {
                if (end < start)
                    SetProperty(ref end, start);
            });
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

        public uint SelectedOfflineAvailability
        {
            get => selectedOfflineAvailability;
            set => SetProperty(ref selectedOfflineAvailability, value);
        }

        /// <summary>
        /// Built once on first read: 0, 1, 5, 15, 30 and 45, then 60, 120 and so on up to 5940 in
        /// steps of 60, giving 105 entries.
        /// </summary>
        public ObservableCollection<uint> OfflineAvailabilities
        {
            get
            {
                if (offlineAvailabilities == null)
                {
                    offlineAvailabilities = new ObservableCollection<uint> { 0, 1, 5, 15, 30, 45 };
                    for (uint i = 1; i <= 99; ++i)
                        offlineAvailabilities.Add(i * 60);
                }
                return offlineAvailabilities;
            }
        }

        public bool CustomStartEndTime
        {
            get => customStartEndTime;
            set => SetProperty(ref customStartEndTime, value);
        }

        /// <summary>
        /// A changed hour runs UpdateStartEndTimes at once; a value equal to the current one
        /// returns false from SetProperty and runs nothing.
        /// </summary>
        public int SelectedStartHour
        {
            get { return selectedStartHour; }
            set
            {
                if (SetProperty(ref selectedStartHour, value))
                    UpdateStartEndTimes(false);
            }
        }

        public int SelectedStartMinute
        {
            get { return selectedStartMinute; }
            set
            {
                if (SetProperty(ref selectedStartMinute, value))
                    Application.Current.Dispatcher.BeginInvokeOnMainThread(() => UpdateStartEndTimes(false));
            }
        }

        public int SelectedEndHour
        {
            get { return selectedEndHour; }
            set
            {
                // Passing true tells UpdateStartEndTimes to move the start back when the end no
                // longer follows it.
                if (SetProperty(ref selectedEndHour, value))
                    UpdateStartEndTimes(true);
            }
        }

        public int SelectedEndMinute
        {
            get { return selectedEndMinute; }
            set
            {
                if (SetProperty(ref selectedEndMinute, value))
                    Application.Current.Dispatcher.BeginInvokeOnMainThread(() => UpdateStartEndTimes(true));
            }
        }

        /// <summary>
        /// Minutes since midnight, e.g. 08:30 gives 8 * 60 + 30 = 510; UpdateStartEndTimes compares
        /// the two totals.
        /// </summary>
        private int SelectedStartTime => (selectedStartHour * 60) + selectedStartMinute;
        private int SelectedEndTime => (selectedEndHour * 60) + selectedEndMinute;

        /// <summary>
        /// Built once on first read with 0 to 23; Minutes below holds 0 to 59, which bounds the
        /// values the pickers can choose.
        /// </summary>
        public ObservableCollection<int> Hours
        {
            get
            {
                if (hours == null)
                {
                    hours = new ObservableCollection<int>();
                    for (int i = 0; i < 24; ++i)
                        hours.Add(i);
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
                    for (int i = 0; i < 60; ++i)
                        minutes.Add(i);
                }
                return minutes;
            }
        }

        public bool CustomWeekDays
        {
            get => customWeekDays;
            set => SetProperty(ref customWeekDays, value);
        }

        private DelegateCommand _createCommand;
        /// <summary>
        /// Each command is created on first read and reused afterwards.
        /// </summary>
        public DelegateCommand CreateCommand => _createCommand ?? (_createCommand = new DelegateCommand(ExecuteCreateCommand));

        private DelegateCommand selectUsers;
        public DelegateCommand SelectUsers => selectUsers ?? (selectUsers = new DelegateCommand(ExecuteSelectUsersCmd));

        private DelegateCommand selectLocks;
        public DelegateCommand SelectLocks => selectLocks ?? (selectLocks = new DelegateCommand(ExecuteSelectLocksCmd));

        DelegateCommand _abortCommand;
        public DelegateCommand AbortCommand => _abortCommand ?? (_abortCommand = new DelegateCommand(ExecuteAbortCommand));

        private int usersSelected;
        public int UsersSelected
        {
            get => usersSelected;
            set => SetProperty(ref usersSelected, value);
        }

        private int locksSelected;
        public int LocksSelected
        {
            get => locksSelected;
            set => SetProperty(ref locksSelected, value);
        }
        /// <summary>
        /// Going back leaves the page, and OnNavigatedFrom then resets the form.
        /// </summary>
        public async void ExecuteAbortCommand()
        {
            await NavigationService.GoBackAsync();
        }

        /// <summary>
        /// Runs on every navigation to this page, so returning to it reloads users and locks.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Reload the data from the server after navigating to the view
            await RefreshDataAsync();
        }
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Resets the text fields content on navigating away from the view
            ClearFields();
        }

        /// <summary>
        /// Passes the current Users collection under the "Users" key; the dialog marks entries
        /// through their IsSelected flags.
        /// </summary>
        public void ExecuteSelectUsersCmd()
        {
            DialogParameters parameters = new DialogParameters { { "Users", Users } };

            try
            {
                PopupDialogService.ShowDialog("SelectUsersDialog", parameters, dialogResult =>
                {
                    // The dialog hands back the collection it edited, and the selection is rebuilt
                    // from its IsSelected flags, so a user deselected in the dialog also drops out
                    // of selectedUsers. Cancel hands back nothing and leaves the selection as it was.
                    if (!dialogResult.Parameters.ContainsKey("Users"))
                        return;
                    Users = dialogResult.Parameters.GetValue<ObservableCollection<SelectableUser>>("Users");

                    selectedUsers.Clear();
                    foreach (SelectableUser item in Users)
                    {
                        if (item.IsSelected)
                            selectedUsers.Add(item.userDto);
                    }
                    // Drives the count of selected users shown on the page.
                    UsersSelected = selectedUsers.Count;
                });
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Passes LockList and Locks under their own keys; only "LockList" is read back from the
        /// result.
        /// </summary>
        public void ExecuteSelectLocksCmd()
        {
            DialogParameters parameters = new DialogParameters { { "LockList", LockList }, { "Locks", Locks } };

            try
            {
                PopupDialogService.ShowDialog("SelectLocksDialog", parameters, dialogResult =>
                {
                    // A result without "LockList" leaves the previous barrel selection untouched.
                    if (!dialogResult.Parameters.ContainsKey("LockList"))
                        return;
                    LockList = dialogResult.Parameters.GetValue<ObservableCollection<Grouping<SelectableLock, SelectableLockBarrel>>>("LockList");

                    selectedLockBarrels.Clear();
                    foreach (var grouping in LockList)
                    {
                        // Reads the barrels from the grouping key rather than the grouping's
                        // items, so single-barrel locks, whose groupings have null items, still
                        // contribute their barrel.
                        foreach (var barrel in grouping.Key.Barrels)
                        {
                            if (barrel.IsSelected)
                                selectedLockBarrels.Add(barrel.lockBarrelDto);
                        }
                    }
                    // Counts barrels, not locks, so one lock with two selected barrels shows 2.
                    LocksSelected = selectedLockBarrels.Count;
                });
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Loads users first and then locks, one after the other; a failed user load shows an alert
        /// and still goes on to the locks.
        /// </summary>
        private async Task RefreshDataAsync(bool ignoreBusyState = false)
        {
            // Don't refresh if there is already refreshing in progress
            if (IsBusy && !ignoreBusyState)
                return;

            IsRefreshing = true;
            cancellationTokenSource = new CancellationTokenSource();

            try
            {
                // Requests page 1 with a page size of int.MaxValue so the whole list arrives in
                // one response.
                var usersResult = await this.usersApi.GetUsersAsync(currentUser.OrganisationId, false, 1, int.MaxValue, null, currentUser?.IsOrganisationOwner ?? false, cancellationTokenSource.Token);
                cancellationTokenSource.Token.ThrowIfCancellationRequested();
                if (usersResult.Succeeded)
                {
                    // Replaces Users with new SelectableUser wrappers, so selection flags from
                    // earlier dialog runs are not carried over.
                    Users.Clear();
                    foreach (SelectableUser selectableUser in usersResult.Data.Content.Select(x => new SelectableUser(x)))
                        Users.Add(selectableUser);
                }
                else if (usersResult.RequestError == DraneTra.ClientLibrary.RequestError.Forbidden)
                {
                    // A Forbidden error gets a fixed access message; any other failure gets the
                    // generic error text.
                    await DialogService.DisplayAlertAsync("Access denied", "You might be part of a group with no access to this function.", "OK");
                }
                else
                {
                    await DialogService.DisplayAlertAsync("Error", "The required resources could not be loaded", "OK");
                }

                var locksResult = await locksApi.GetLocksAsync(currentUser.OrganisationId, false, 1, int.MaxValue, null, cancellationTokenSource.Token);
                cancellationTokenSource.Token.ThrowIfCancellationRequested();
                if (locksResult.Succeeded)
                {
                    // AddLock appends to LockList, which is what the lock dialog reads, so both
                    // are cleared before a refresh adds the groupings again.
                    Locks.Clear();
                    LockList.Clear();
                    // A successful response with null content leaves both lists empty.
                    if (locksResult.Data.Content != null)
                    {
                        foreach (var lockDto in locksResult.Data.Content)
                            AddLock(lockDto);
                    }
                }
                else
                {
                    if (locksResult.RequestError == DraneTra.ClientLibrary.RequestError.Forbidden)
                    {
                        await DialogService.DisplayAlertAsync("Access denied", "You might be part of a group with no access to this function.", "OK");
                    }
                    else
                    {
                        await DialogService.DisplayAlertAsync("Error", "The required resources could not be loaded", "OK");
                    }
                }
            }
            catch (TaskCanceledException) { }
            finally
            {
                cancellationTokenSource = null;
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Locks without a SystemId are skipped; an unnamed lock is shown as its SystemId in hex
        /// without dashes, e.g. bytes 0A and FF give "0AFF".
        /// </summary>
        private void AddLock(DraneTra.ClientLibrary.API.v0.DTO.Locks.LockDto lockDto)
        {
            if (lockDto?.SystemId == null)
                return;

            var selectableLock = new SelectableLock
            {
                Content = lockDto.Name ?? BitConverter.ToString(lockDto.SystemId).Replace("-", ""),
                Data = lockDto,
                IsChecked = false,
                IsEnabled = true,
                IsExpanded = false,
            };

            if (lockDto.LockBarrels != null)
            {
                foreach (var lockBarrelDto in lockDto.LockBarrels)
                    selectableLock.Barrels.Add(new SelectableLockBarrel(lockBarrelDto,lockDto.LockBarrels.Count > 1));
            }
            // Multi-barrel locks start expanded, and a lock with no barrels is disabled.
            selectableLock.IsExpanded = selectableLock.Barrels.Count > 1;
            selectableLock.IsEnabled = selectableLock.Barrels.Count > 0;

            // Multi-barrel locks carry their barrels as grouping items, single-barrel locks get a
            // grouping with null items, and locks with zero barrels get no grouping at all.
            if (selectableLock.Barrels.Count > 1)
            {
                var grouping = new Grouping<SelectableLock, SelectableLockBarrel>(selectableLock, selectableLock.Barrels);
                LockList.Add(grouping);
            }
            if (selectableLock.Barrels.Count == 1)
            {
                var grouping = new Grouping<SelectableLock, SelectableLockBarrel>(selectableLock, null);
                LockList.Add(grouping);
            }
        }

        private void AddUser(DraneTra.ClientLibrary.API.v0.DTO.Users.UserDto userDto) { }

        /// <summary>
        /// Checks the selections before any parsing, so an empty selection shows an alert and sends
        /// nothing.
        /// </summary>
        public async void ExecuteCreateCommand()
        {
            // Don't continue if there is already another request in progress
            if (IsBusy)
                return;

            if (selectedUsers.Count() == 0)
            {
                await DialogService.DisplayAlertAsync("Error", "Please select at least one user.", "OK");
                return;
            }
            if (selectedLockBarrels.Count() == 0)
            {
                await DialogService.DisplayAlertAsync("Error", "Please select at least one lock.", "OK");
                return;
            }

            // Trims Name before ParseInputs reads it.
            TrimInputFields();

            // Parse and convert inputs to the right server format
            string name;
            uint offlineAvailability;
            DateTime start;
            DateTime end;
            TimeSpan? dayStartTime;
            TimeSpan? dayEndTime;

            // Converts the form fields into the values the server expects; see ParseInputs for the
            // date and time rules.
            ParseInputs(out name, out offlineAvailability, out start, out end, out dayStartTime, out dayEndTime);

            // Setting this before the request makes IsBusy true, so a second tap returns at the
            // guard above.
            IsSavingChanges = true;
            cancellationTokenSource = new CancellationTokenSource();
            try
            {
                var addAccessRight = new DraneTra.ClientLibrary.API.v0.DTO.AccessRights.AddAccessRightsDto();
                // Builds the cross product of selections, e.g. 3 users and 2 barrels give 6
                // entries that share the name, weekday flags, date range and day times.
                foreach (var user in selectedUsers)
                {
                    foreach (var lockBarrel in selectedLockBarrels)
                    {
                        addAccessRight.AccessRightInfos.Add(new DraneTra.ClientLibrary.API.v0.DTO.AccessRights.AddAccessRightInfoDto
                        {
                            UserId = user.UserId,
                            LockBarrelId = lockBarrel.LockBarrelId,
                            Name = name,
                            OfflineAvailability = offlineAvailability,
                            OnMonday = this.OnMonday,
                            OnTuesday = this.OnTuesday,
                            OnWednesday = this.OnWednesday,
                            OnThursday = this.OnThursday,
                            OnFriday = this.OnFriday,
                            OnSaturday = this.OnSaturday,
                            OnSunday = this.OnSunday,
                            Start = start,
                            End = end,
                            DayStartTime = dayStartTime,
                            DayEndTime = dayEndTime,
                        });
                    }
                }

                // All entries go in one request, so they succeed or fail together.
                var result = await accessRightsApi.AddAccessRightsAsync(currentUser.OrganisationId, addAccessRight, cancellationTokenSource.Token);
                if (result.Succeeded)
                {
                    await DialogService.DisplayAlertAsync("Success", "The access right(s) was/were created successfully.", "OK");

                    // Returns after going back; finally still runs and clears IsSavingChanges.
                    await NavigationService.GoBackAsync();
                    return;
                }
                // Falls back to the generic text if GetErrorMessage throws or returns a blank
                // string.
                var message = "An error occurred during the request";
                try
                {
                    message = Configuration.GetErrorMessage(result);
                    if (string.IsNullOrWhiteSpace(message))
                    {
                        message = "An error occurred during the request";
                    }
                }
                catch { }

                // Forbidden shows a fixed access text instead of the server-derived message.
                if (result.RequestError == DraneTra.ClientLibrary.RequestError.Forbidden)
                {
                    await DialogService.DisplayAlertAsync("Access denied", "You might be part of a group with no access to this function.", "OK");
                }
                else
                {
                    await DialogService.DisplayAlertAsync("Error", message, "OK");
                }
            }
            catch (TaskCanceledException) { }
            finally
            {
                cancellationTokenSource = null;
                IsSavingChanges = false;
            }
        }

        /// <summary>
        /// Joins the first and last names with a space when both are present, uses either one alone
        /// otherwise, falls back to Email, and returns "" when none are set or userDto is null.
        /// </summary>
        private string GetUserDisplayName(DraneTra.ClientLibrary.API.v0.DTO.Users.UserDto userDto)
        {
            string name = "";
            if (userDto?.FirstName != null && !string.IsNullOrEmpty(userDto.FirstName))
            {
                name = userDto.FirstName;
            }
            if (userDto?.LastName != null && !string.IsNullOrEmpty(userDto.LastName))
            {
                name = name.Length == 0 ? userDto.LastName : $"{name} {userDto.LastName}";
            }
            if (name.Length == 0)
            {
                if (userDto?.Email != null)
                {
                    name = userDto.Email;
                }
            }
            return name;
        }

        /// <summary>
        /// Widens the dates to whole days and sends time-of-day limits only when CustomStartEndTime
        /// is on.
        /// </summary>
        private void ParseInputs(out string name, out uint offlineAvailability, out DateTime start, out DateTime end, out TimeSpan? dayStartTime, out TimeSpan? dayEndTime)
        {
            // An empty name is sent as null.
            name = string.IsNullOrEmpty(Name) ? null : Name;
            offlineAvailability = this.SelectedOfflineAvailability;
            // Start 5 May 14:20 becomes 5 May 00:00:00.000 and End becomes 23:59:59.999 of its
            // day; both are new values with unspecified kind.
            start = new DateTime(Start.Year, Start.Month, Start.Day, 0, 0, 0, 0);
            end = new DateTime(End.Year, End.Month, End.Day, 23, 59, 59, 999);
            // Seconds are always 0, e.g. 08:30 gives 08:30:00.
            dayStartTime = CustomStartEndTime ? new TimeSpan(SelectedStartHour, SelectedStartMinute, 0) : (TimeSpan?)null;
            dayEndTime = CustomStartEndTime ? new TimeSpan(SelectedEndHour, SelectedEndMinute, 0) : (TimeSpan?)null;
        }

        private void TrimInputFields()
        {
            // Writes back through the Name setter, so the page shows the trimmed text.
            this.Name = this.Name.SecureTrim();
        }

        /// <summary>
        /// When the end is not later than the start, moves one side to sit one minute from the
        /// other. It writes the backing fields directly so the setters do not run it again, then
        /// raises all four changes.
        /// </summary>
        private void UpdateStartEndTimes(bool updateStart)
        {
            // Returns at once when the end is already later than the start; equal times are
            // adjusted.
            if (SelectedEndTime > SelectedStartTime)
                return;

            try
            {
                // Avoid boundary checks
                if (selectedStartHour == 23 && selectedStartMinute == 59)
                    selectedStartMinute = 58;
                // An end of 00:00 becomes 00:01 so the start can be put at 00:00 without a
                // negative minute.
                if (selectedEndHour == 0 && selectedEndMinute == 0)
                    selectedEndMinute = 1;

                // Example with updateStart true: start 10:30 and end set to 09:15 gives start hour
                // 9 and minute 14, so 09:14 to 09:15.
                if (updateStart)
                {
                    selectedStartHour = selectedEndMinute == 0 ? selectedEndHour - 1 : selectedEndHour; // Only decrement hours if we are at zero minutes
                    selectedStartMinute = selectedStartHour == selectedEndHour ? selectedEndMinute - 1 : 59; // Only decrement minutes if we stay in the same hour
                }
                else
                {
                    selectedEndHour = selectedStartMinute == 59 ? selectedStartHour + 1 : selectedStartHour; // Only increment hours if we are at 59 minutes
                    selectedEndMinute = this.SelectedStartHour == selectedEndHour ? selectedStartMinute + 1 : 0; // Only increment minutes if we stay in the same hour
                }
            }
            finally
            {
                // Raised in finally so the pickers always show the field values, even if an
                // assignment above fails.
                RaisePropertyChanged(nameof(SelectedStartHour));
                RaisePropertyChanged(nameof(SelectedStartMinute));
                RaisePropertyChanged(nameof(SelectedEndHour));
                RaisePropertyChanged(nameof(SelectedEndMinute));
            }
        }

        /// <summary>
        /// Restores every field to its default and empties the user and lock lists along with both
        /// selections and their counters.
        /// </summary>
        public void ClearFields()
        {
            Name = "";
            SelectedOfflineAvailability = 0;
            // Start is set before End, so the End setter clamps against the new start.
            Start = DateTime.Now;
            End = DateTime.Now;

            OnMonday = true;
            OnTuesday = true;
            OnWednesday = true;
            OnThursday = true;
            OnFriday = true;
            OnSaturday = true;
            OnSunday = true;
            CustomWeekDays = false;
            CustomStartEndTime = false;
            // These go through the property setters, so each change runs UpdateStartEndTimes; the
            // minute calls are queued and run after ClearFields returns.
            SelectedStartHour = 8;
            SelectedStartMinute = 0;
            SelectedEndHour = 17;
            SelectedEndMinute = 0;

            Locks.Clear();
            Users.Clear();

            // The counters are updated after clearing, so the page shows 0 for both selections.
            selectedUsers.Clear();
            UsersSelected = selectedUsers.Count;
            selectedLockBarrels.Clear();
            LocksSelected = selectedLockBarrels.Count;
        }
    }
}
