/*
 * Runs the screen for one connected Bluetooth lock. It shows the lock's state, polls it, checks
 * whether the user holds a valid access right, and sends the unlock sequence. OnNavigatedTo reads
 * the lock and its first state bytes from the navigation parameters and keeps that state in
 * OldLockState. If the lock reports an offline key, it also matches the lock against the
 * synchronized access rights and starts a poll that repeats about every second. Each poll, and the
 * one read after an unlock, compares the new state with OldLockState to raise animation events and
 * queue access-log entries. ExecuteOpenCommand writes the opening time, then gets a key from the
 * server or from stored weekly offline keys, and sends the parameters before the key.
 */
using bLockManager.Data;
using bLockManager.Interfaces;
using bLockManager.Services;
using GALNEREL.BelviDor.Communication;
using GALNEREL.BelviDor.Services;
using DraneTra.ClientLibrary.API.v0;
using DraneTra.ClientLibrary.API.v0.Constants;
using DraneTra.ClientLibrary.API.v0.DTO.LockAccess;
using DraneTra.ClientLibrary.API.v0.DTO.LockAccessLogs;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace bLockManager.ViewModels
{
    /// <summary>
    /// View model whose state is shared between the UI thread, the poll running on pool threads and
    /// the async open command, which coordinate only through the IsConnected, SendKey and isBusy
    /// flags.
    /// </summary>
    public class LockAccessPageViewModel : ViewModelBase
    {
        IBleCommunicationService bleCommunicationService;

        /// <summary>
        /// The lock passed in by navigation. Its Index selects the barrel within the matched lock's
        /// LockBarrels, and it is cast to a byte in every log entry.
        /// </summary>
        public BleGalnerelLock galnerelLock;
        CryptoService cryptoService;
        LockCommandPacketFactory packetFactory;
        ILockAccessApi LockAccessApi;

        /// <summary>
        /// True from OnNavigatedTo until disconnection or leaving the page. The poll reschedules
        /// itself only while this is true, and DisconnectedHandler acts only once because it clears
        /// the flag.
        /// </summary>
        bool IsConnected;
        /// <summary>
        /// Set while ExecuteOpenCommand runs, so the poll skips its state read and does not compete
        /// with the parameter and key exchanges. Rescheduling goes on meanwhile.
        /// </summary>
        bool SendKey = false;
        /// <summary>
        /// Re-entry guard for ExecuteOpenCommand. A second tap while an open is in progress returns
        /// at once.
        /// </summary>
        bool isBusy;

        DelegateCommand _disconnectCommand;
        /// <summary>
        /// Created lazily on first access, then reused.
        /// </summary>
        public DelegateCommand DisconnectCommand => _disconnectCommand ?? (_disconnectCommand = new DelegateCommand(ExecuteDisconnectCommand));

        DelegateCommand _openCommand;
        public DelegateCommand OpenCommand => _openCommand ?? (_openCommand = new DelegateCommand(ExecuteOpenCommand));

        ImageSource logo;
        public ImageSource Logo
        {
            get { return logo; }
            set { SetProperty(ref logo, value, nameof(Logo)); }
        }

        public string serialNumber = "";
        public string SerialNumber
        {
            get { return serialNumber; }
            set { SetProperty(ref serialNumber, value, nameof(SerialNumber)); }
        }

        public string name = "";
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value, nameof(Name)); }
        }

        public string description = "";
        public string Description
        {
            get { return description; }
            set { SetProperty(ref description, value, nameof(Description)); }
        }

        public int rssiLevel;
        public int RssiLevel
        {
            get { return rssiLevel; }
            set { SetProperty(ref rssiLevel, value, nameof(RssiLevel)); }
        }

        public bool isKnown;
        public bool IsKnown
        {
            get { return isKnown; }
            set { SetProperty(ref isKnown, value, nameof(IsKnown)); }
        }


        public bool isNotKnown;
        public bool IsNotKnown
        {
            get { return isNotKnown; }
            set { SetProperty(ref isNotKnown, value, nameof(IsNotKnown)); }
        }

        public bool keyAvailable;
        public bool KeyAvailable
        {
            get { return keyAvailable; }
            set { SetProperty(ref keyAvailable, value, nameof(KeyAvailable)); }
        }

        public string isOpenString;
        public string IsOpenString
        {
            get { return isOpenString; }
            set { SetProperty(ref isOpenString, value, nameof(IsOpenString)); }
        }

        public bool isOpen;
        public bool IsOpen
        {
            get { return isOpen; }
            set { SetProperty(ref isOpen, value, nameof(IsOpen)); }
        }

        public string canOpenString;
        public string CanOpenString
        {
            get { return canOpenString; }
            set { SetProperty(ref canOpenString, value, nameof(CanOpenString)); }
        }

        public string keyStatusText;
        public string KeyStatusText
        {
            get { return keyStatusText; }
            set { SetProperty(ref keyStatusText, value, nameof(KeyStatusText)); }
        }


        public bool chargingAnimation;
        public bool ChargingAnimation
        {
            get { return chargingAnimation; }
            set { SetProperty(ref chargingAnimation, value, nameof(ChargingAnimation)); }
        }

        public bool openAnimation;
        public bool OpenAnimation
        {
            get { return openAnimation; }
            set { SetProperty(ref openAnimation, value, nameof(OpenAnimation)); }
        }

        /// <summary>
        /// Opening time sent with the "Open" animation. SetTime replaces it with the barrel's
        /// custom time when the lock accepts that value, and resets it to defaultOpenTime
        /// otherwise.
        /// </summary>
        public int openTime = 8;
        public int defaultOpenTime = 8;

        /// <summary>
        /// Access right that produced the current key. It comes from the server reply or from
        /// CheckPossibleAccessRight, and it is recorded only in OpeningPossible log entries.
        /// </summary>
        int accessRightId;
        /// <summary>
        /// Synchronized lock entry matched by serial number in OnNavigatedTo. It is null when
        /// nothing matched. OpenOffline does nothing while it is null, and SetTime falls back to
        /// the default time.
        /// </summary>
        public OfflineAccessLockDto accessLockDto;
        /// <summary>
        /// Filled by CheckPossibleAccessRight from the offline key for the current week and year.
        /// They are read only right after KeyAvailable turns true.
        /// </summary>
        public byte[] SetParametersCommand;
        public byte[] UnlockCommand;

        /// <summary>
        /// Last parsed lock state, used as the baseline for detecting transitions. OnNavigatedTo
        /// seeds it, and each successful poll or one-off status read replaces it.
        /// </summary>
        GetStateCommandResponseData OldLockState;

        public ISynchronizationService synchronizationService { get; }

        /// <summary>
        /// Carries an animation name ("Charging", "Open" or "Stop") and a duration. The duration is
        /// null for charging when the lock has no custom charging time.
        /// </summary>
        public event EventHandler<AnimationEventArgs> AnimationRequested;

        public LockAccessPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IBleCommunicationService bleCommunicationService,
            ILockAccessApi lockAccessApi, ISynchronizationService synchronizationService) : base(navigationService, dialogService)
        {
            // A logo that fails to load is ignored, and Logo stays null.
            try
            {
                Logo = ImageSource.FromFile(Configuration.LogoPath);
            }
            catch
            {
            }
            this.bleCommunicationService = bleCommunicationService;
            LockAccessApi = lockAccessApi;
            this.synchronizationService = synchronizationService;
            // Registered here once per instance. OnNavigatedFrom and DisconnectedHandler each
            // remove it again.
            bleCommunicationService.AddDisconnectHandler(DisconnectedHandler);
            IsConnected = false;
            cryptoService = new CryptoService();
            // The packet factory builds the GetState commands used by the poll and by
            // RequestLockStatusOnce.
            packetFactory = new LockCommandPacketFactory(cryptoService, new UtcIso8601DateTimeService());
        }

        /// <summary>
        /// Leaving the page always disconnects. Polling stops and DisconnectedHandler is
        /// unregistered first, so the disconnect does not navigate back once more.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            IsConnected = false;
            bleCommunicationService.RemoveDisconnectHandler(DisconnectedHandler);
            ExecuteDisconnectCommand();
        }

        /// <summary>
        /// Runs the whole setup inside one try block. Any failure, such as a missing parameter, an
        /// unknown lock or a barrel index out of range, is shown as an alert with the stack trace,
        /// and the rest of the setup is skipped.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // Cleared first so that a lock without an offline key shows neither the known nor
                // the not-known state. The poll is then never started, because only the
                // OfflineKeyIsSet branch schedules it.
                IsKnown = false;
                IsNotKnown = false;
                KeyAvailable = false;
                OpenAnimation = false;

                IsConnected = true;
                // IsConnected is set before the lock is read, so a disconnect that arrives from
                // here on navigates back.
                galnerelLock = parameters.GetValue<BleGalnerelLock>("GalnerelLock");
                RssiLevel = galnerelLock.rssiLevel;
                SerialNumber = galnerelLock.SerialNumber;
                Description = galnerelLock.Description;
                Name = galnerelLock.Name;
                ChargingAnimation = galnerelLock.IsPassiv;
                // Clears any busy state left in the shared BLE service by an earlier command, so
                // the first poll and IsDeviceBusy checks start fresh.
                bleCommunicationService.ResetBusy();

                // Raw state bytes already read by the previous page. They are parsed here so the
                // first poll has a baseline and the first transition it reports is a real change.
                var stateResponseBytes = parameters.GetValue<IReadOnlyList<byte>>("Status");
                LockResponseDataParser lockResponseDataParser = new LockResponseDataParser();
                var getStateCommandResponseData = lockResponseDataParser.ParseGetStateCommandResponse(stateResponseBytes);
                OldLockState = getStateCommandResponseData;

                IsOpen = getStateCommandResponseData.IsOpen;
                if (IsOpen)
                {
                    IsOpenString = "OPENED";
                }
                else
                {
                    IsOpenString = "CLOSED";
                }
                // CheckLockKnown sets IsKnown to true on a match, but the line below replaces it
                // with the access-right result. For example, a lock that is known but outside
                // every time window ends with IsKnown false and IsNotKnown true.
                if (getStateCommandResponseData.OfflineKeyIsSet)
                {
                    // CheckLockKnown returns null when no synchronized lock matches SerialNumber.
                    // The ElementAt call below then throws, and the catch turns that into an error
                    // alert.
                    accessLockDto = CheckLockKnown(synchronizationService.UserAccessRights);
                    // galnerelLock.Index selects the barrel. It must lie within LockBarrels, or
                    // ElementAt throws.
                    IsKnown = CheckAccessRights(accessLockDto.LockBarrels.ElementAt(galnerelLock.Index).AccessRights);
                    // Started before the charging animation so the first poll is queued even if
                    // raising the event throws.
                    ScheduleStatusRequest();

                    if (galnerelLock.IsPassiv)
                    {
                        // The charging duration is the lock's CustomChargingTime when it has a
                        // value, otherwise null.
                        AnimationRequested?.Invoke(this, new AnimationEventArgs("Charging", accessLockDto.CustomChargingTime.HasValue ? accessLockDto.CustomChargingTime.GetValueOrDefault() : (int?)null));
                    }
                    // Set last, so a failure above leaves both flags false.
                    IsNotKnown = !IsKnown;
                }
            }
            catch (Exception e)
            {
                // The alert is not awaited, so the method returns while the dialog is still
                // showing.
                DialogService.DisplayAlertAsync("Error OnNavigatedTo", e.Message+e.StackTrace, "OK");
            }

        }



        /// <summary>
        /// Arms one poll. The timer fires once after 1000 ms because the callback returns false.
        /// The background task then reads the state and calls this method again while IsConnected
        /// holds, so the real interval is one second plus the time of the BLE exchange.
        /// </summary>
        private void ScheduleStatusRequest()
        {
            // The timer callback only starts the background work. The async lambda is not awaited,
            // so the timer never waits for the BLE exchange.
            Device.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
            {
                Task.Factory.StartNew(async () =>
                {
                    ILockCommandResponse statusResponse;
                    // While an open command is sending the parameters and key, this read is
                    // skipped and only rescheduling happens.
                    if (!SendKey)
                    {
                        // A failed read is caught below, so the poll is still rescheduled.
                        try
                        {
                            ILockCommandPacket statusCommand = packetFactory.CreateGetStateCommand();
                            statusResponse = await bleCommunicationService.SendCommandAsync(statusCommand);
                            // Measured signal strength
                            RssiLevel = await bleCommunicationService.ReadRssi();
                            // A null response or missing data leaves OldLockState unchanged, so a
                            // transition is still reported on a later successful poll.
                            if (statusResponse != null && statusResponse.ReceivedData != null)
                            {
                                var stateResponseBytes = statusResponse.ReceivedData;
                                LockResponseDataParser lockResponseDataParser = new LockResponseDataParser();
                                var getStateCommandResponseData = lockResponseDataParser.ParseGetStateCommandResponse(stateResponseBytes);
                                IsOpen = getStateCommandResponseData.IsOpen;
                                if (IsOpen)
                                {
                                    IsOpenString = "OPENED";
                                }
                                else
                                {
                                    IsOpenString = "CLOSED";
                                }
                                // OpenAnimation follows CanOpen on every poll, while the "Open"
                                // event below fires only on a false-to-true change.
                                OpenAnimation = getStateCommandResponseData.CanOpen;
                                CanOpenString = getStateCommandResponseData.CanOpen.ToString();

                                // Each of the four checks compares the baseline with the new
                                // state, so each change is logged once. For example, if the
                                // baseline has CanOpen false and IsOpen false and the new state
                                // has both true, this poll queues OpeningPossible and Opened.
                                if (!OldLockState.CanOpen && getStateCommandResponseData.CanOpen)
                                {
                                    AnimationRequested?.Invoke(this, new AnimationEventArgs("Open", openTime));
                                    var logEntry = new AddLockAccessLogDto()
                                    {
                                        LockId = accessLockDto.LockId,
                                        LockBarrelIndex = (byte)galnerelLock.Index,
                                        AccessRightId = accessRightId,
                                        Action = LockAccessAction.OpeningPossible,
                                        Timestamp = DateTime.Now,
                                    };
                                    synchronizationService.AddLog(logEntry);
                                }
                                // When CanOpen falls back, the open animation is stopped, and
                                // charging restarts for passive locks.
                                if (OldLockState.CanOpen && !getStateCommandResponseData.CanOpen)
                                {
                                    AnimationRequested?.Invoke(this, new AnimationEventArgs("Stop", 1));
                                    if (galnerelLock.IsPassiv)
                                    {
                                        AnimationRequested?.Invoke(this, new AnimationEventArgs("Charging", accessLockDto.CustomChargingTime.HasValue ? accessLockDto.CustomChargingTime.GetValueOrDefault() : (int?)null));
                                    }
                                    var logEntry = new AddLockAccessLogDto()
                                    {
                                        LockId = accessLockDto.LockId,
                                        LockBarrelIndex = (byte)galnerelLock.Index,
                                        Action = LockAccessAction.OpeningNotPossible,
                                        Timestamp = DateTime.Now
                                    };
                                    synchronizationService.AddLog(logEntry);
                                }
                                // IsOpen transitions give the Opened and Locked log entries. They
                                // do not depend on the CanOpen checks above, so one poll can log
                                // up to two entries.
                                if (!OldLockState.IsOpen && getStateCommandResponseData.IsOpen)
                                {
                                    var logEntry = new AddLockAccessLogDto()
                                    {
                                        LockId = accessLockDto.LockId,
                                        LockBarrelIndex = (byte)galnerelLock.Index,
                                        Action = LockAccessAction.Opened,
                                        Timestamp = DateTime.Now
                                    };
                                    synchronizationService.AddLog(logEntry);
                                }
                                if (OldLockState.IsOpen && !getStateCommandResponseData.IsOpen)
                                {
                                    var logEntry = new AddLockAccessLogDto()
                                    {
                                        LockId = accessLockDto.LockId,
                                        LockBarrelIndex = (byte)galnerelLock.Index,
                                        Action = LockAccessAction.Locked,
                                        Timestamp = DateTime.Now
                                    };
                                    synchronizationService.AddLog(logEntry);
                                }

                                // Updated only after every comparison, so all four checks use the
                                // same previous state.
                                OldLockState = getStateCommandResponseData;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // The poll stops once DisconnectedHandler, or leaving the page, clears
                    // IsConnected. A poll already in flight still finishes its send first.
                    if (IsConnected)
                    {
                        ScheduleStatusRequest();
                    }
                });

                // Returning false stops the timer from repeating. The self-call above arms the
                // next poll.
                return false;
            });
        }






        /// <summary>
        /// Runs when the BLE service reports a disconnect. The IsConnected check makes it act only
        /// once, and it does nothing after OnNavigatedFrom has cleared the flag.
        /// </summary>
        public void DisconnectedHandler(Object sender, EventArgs e)
        {
            if (IsConnected)
            {
                AnimationRequested?.Invoke(this, new AnimationEventArgs("Stop", 1));
                IsConnected = false;
                bleCommunicationService.RemoveDisconnectHandler(DisconnectedHandler);
                // The disconnect may be reported off the UI thread, and BeginInvokeOnMainThread
                // queues the navigation onto the UI thread.
                Device.BeginInvokeOnMainThread(GoBack);
            }
        }


        /// <summary>
        /// async void, so an exception from the navigation is not returned to DisconnectedHandler.
        /// </summary>
        public async void GoBack()
        {
            await NavigationService.GoBackAsync();
        }


        /// <summary>
        /// Called by the command binding and by OnNavigatedFrom. DisconnectedHandler may then run,
        /// unless it has already been unregistered.
        /// </summary>
        public void ExecuteDisconnectCommand()
        {
            bleCommunicationService.Disconnect();
        }


        /// <summary>
        /// Finds the synchronized lock whose SystemId matches SerialNumber. The first match wins,
        /// and it also sets IsKnown and replaces Name with the stored name. Returns null when
        /// nothing matches or the collection is empty.
        /// </summary>
        public OfflineAccessLockDto CheckLockKnown(ObservableCollection<OfflineAccessLockDto> offlineAccessDto)
        {
            foreach (OfflineAccessLockDto offlineAccessLockDto in offlineAccessDto)
            {

                // BitConverter writes uppercase hex with dashes, for example bytes {0x0A, 0x1B}
                // become "0A-1B" and then "0A1B". The Equals check that follows is case-sensitive,
                // so a SerialNumber in lowercase hex never matches.
                var normalizedLockSystemId = BitConverter.ToString(offlineAccessLockDto.SystemId).Replace("-", "");

                if (normalizedLockSystemId.Equals(SerialNumber))
                {
                    IsKnown = true;
                    Name = offlineAccessLockDto.Name;
                    return offlineAccessLockDto;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true if any access right allows access right now. It checks the weekday, the
        /// Start–End window, the optional daily time window and, in offline mode, how long ago the
        /// last sync was. It does not stop at the first match, and an empty list gives false.
        /// </summary>
        public bool CheckAccessRights(List<OfflineAccessLockDto.AccessRightDto> accessRights)
        {
            bool result = false;
            // No right grants access alone. Each must pass every check in turn, and result only
            // ever changes from false to true.
            foreach (OfflineAccessLockDto.AccessRightDto accessRight in accessRights)
            {
                if (CheckDayOfWeek(accessRight))
                {
                    if (accessRight.Start < DateTime.Now && DateTime.Now < accessRight.End)
                    {
                        bool dayStart = true;
                        bool dayEnd = true;
                        // Milliseconds are dropped, so now runs in whole seconds of local time.
                        TimeSpan now = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);

                        if (accessRight.DayStartTime != null)
                        {
                            // A missing DayStartTime or DayEndTime leaves that side open. Both
                            // bounds are strict: with a window of 08:00–17:00, access fails at
                            // exactly 08:00:00 and at 17:00:00, and passes at 08:00:01.
                            if (!(accessRight.DayStartTime < now))
                            {
                                dayStart = false;
                            }
                        }
                        if (accessRight.DayEndTime != null)
                        {
                            if (!(accessRight.DayEndTime > now))
                            {
                                dayEnd = false;
                            }
                        }
                        if (dayStart && dayEnd)
                        {
                            // Online mode accepts a right that passes the checks above. Offline
                            // mode also needs the last successful sync to be recent enough.
                            if (synchronizationService.OfflineModus)
                            {
                                Data.Configuration.DisplayTime(Data.Configuration.datePatt, DateTime.Now);
                                Data.Configuration.DisplayTime(Data.Configuration.datePatt, synchronizationService.LastSuccessfullPollTime.GetValueOrDefault());
                                // The minutes since the last successful poll are rounded up to
                                // whole minutes. For example, 150 s gives 150 + 59 = 209 and 209 /
                                // 60 = 3, so the right needs OfflineAvailability of at least 3.
                                // Exactly 120 s gives 179 / 60 = 2, and 0 s gives 0.
                                var diff = (synchronizationService.LastSuccessfullPollTime.GetValueOrDefault() - DateTime.Now);
                                var roundedDiff = Math.Round(diff.TotalSeconds);
                                if (roundedDiff < 0)
                                {
                                    roundedDiff *= -1;
                                }
                                roundedDiff = roundedDiff + 59;     // ganze Minuten --> Aufrunden
                                // The cast applies to roundedDiff, which is already positive,
                                // before the division, so this is whole-number division that drops
                                // the remainder.
                                var currentDiff = (uint)roundedDiff / 60;
                                if (accessRight.OfflineAvailability >= currentDiff)
                                {
                                    result = true;
                                }
                            }
                            else
                            {
                                result = true;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Uses the same weekday, date-window, daily-window and offline-age checks as
        /// CheckAccessRights, with Offline chosen by the caller. Results come back through
        /// KeyAvailable, accessRightId, SetParametersCommand and UnlockCommand, not through the
        /// returned value, which is false on every path.
        /// </summary>
        public bool CheckPossibleAccessRight(List<OfflineAccessLockDto.AccessRightDto> accessRights, bool Offline)
        {
            foreach (OfflineAccessLockDto.AccessRightDto accessRight in accessRights)
            {
                if (CheckDayOfWeek(accessRight))
                {
                    if (accessRight.Start < DateTime.Now && DateTime.Now < accessRight.End)
                    {
                        bool dayStart = true;
                        bool dayEnd = true;
                        TimeSpan now = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);

                        if (accessRight.DayStartTime != null)
                        {
                            if (!(accessRight.DayStartTime < now))
                            {
                                dayStart = false;
                            }
                        }
                        if (accessRight.DayEndTime != null)
                        {
                            if (!(accessRight.DayEndTime > now))
                            {
                                dayEnd = false;
                            }
                        }
                        if (dayStart && dayEnd)
                        {
                            // In both branches the key is picked by the calendar week and year of
                            // DateTime.Now, using the week rule and first weekday of
                            // Configuration.cultureInfo. If that culture's rules differ from the
                            // ones used to generate the keys, no key matches.
                            if (Offline)
                            {
                                Data.Configuration.DisplayTime(Data.Configuration.datePatt, DateTime.Now);
                                Data.Configuration.DisplayTime(Data.Configuration.datePatt, synchronizationService.LastSuccessfullPollTime.GetValueOrDefault());
                                var diff = (synchronizationService.LastSuccessfullPollTime.GetValueOrDefault() - DateTime.Now);
                                var roundedDiff = Math.Round(diff.TotalSeconds);
                                if (roundedDiff < 0)
                                {
                                    roundedDiff *= -1;
                                }
                                roundedDiff = roundedDiff + 59;     // ganze Minuten --> Aufrunden
                                var currentDiff = (uint)roundedDiff / 60;
                                if (accessRight.OfflineAvailability >= currentDiff)
                                {
                                    var calendar = Data.Configuration.cultureInfo.Calendar;
                                    var calendarWeekRule = Data.Configuration.cultureInfo.DateTimeFormat.CalendarWeekRule;
                                    var firstDayOfWeek = Data.Configuration.cultureInfo.DateTimeFormat.FirstDayOfWeek;

                                    var week = calendar.GetWeekOfYear(DateTime.Now, calendarWeekRule, firstDayOfWeek);
                                    var year = calendar.GetYear(DateTime.Now);

                                    // Every matching key is applied in turn, so when several
                                    // rights or keys match, the last one in list order supplies
                                    // the commands and accessRightId.
                                    foreach (var lockAccessKeysDto in accessRight.LockAccessKeys)
                                    {
                                        // Week and year must both match. A key for week 1 of the
                                        // previous year does not count, even when GetWeekOfYear
                                        // returns week 1 for a date late in December.
                                        if (week == lockAccessKeysDto.Week && year == lockAccessKeysDto.Year)
                                        {
                                            KeyAvailable = true;
                                            accessRightId = accessRight.AccessRightId;
                                            SetParametersCommand = lockAccessKeysDto.SetParametersCommand;
                                            UnlockCommand = lockAccessKeysDto.UnlockCommand;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                var calendar = Data.Configuration.cultureInfo.Calendar;
                                var calendarWeekRule = Data.Configuration.cultureInfo.DateTimeFormat.CalendarWeekRule;
                                var firstDayOfWeek = Data.Configuration.cultureInfo.DateTimeFormat.FirstDayOfWeek;

                                var week = calendar.GetWeekOfYear(DateTime.Now, calendarWeekRule, firstDayOfWeek);
                                var year = calendar.GetYear(DateTime.Now);

                                foreach (var lockAccessKeysDto in accessRight.LockAccessKeys)
                                {
                                    if (week == lockAccessKeysDto.Week && year == lockAccessKeysDto.Year)
                                    {
                                        KeyAvailable = true;
                                        accessRightId = accessRight.AccessRightId;
                                        SetParametersCommand = lockAccessKeysDto.SetParametersCommand;
                                        UnlockCommand = lockAccessKeysDto.UnlockCommand;
                                    }
                                }
                                
                            }
                        }

                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Maps today's local weekday to the right's matching flag. The seven cases cover every
        /// DayOfWeek value.
        /// </summary>
        public bool CheckDayOfWeek(OfflineAccessLockDto.AccessRightDto accessRight)
        {
            switch (DateTime.Now.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    return accessRight.OnMonday;
                case DayOfWeek.Tuesday:
                    return accessRight.OnTuesday;
                case DayOfWeek.Wednesday:
                    return accessRight.OnWednesday;
                case DayOfWeek.Thursday:
                    return accessRight.OnThursday;
                case DayOfWeek.Friday:
                    return accessRight.OnFriday;
                case DayOfWeek.Saturday:
                    return accessRight.OnSaturday;
                case DayOfWeek.Sunday:
                    return accessRight.OnSunday;
            }
            // Reached only for a DayOfWeek value outside the seven named days.
            return false;
        }


        /// <summary>
        /// Unlocks with the stored weekly offline key of the current barrel. Used in offline mode
        /// and when the server request fails. It does nothing when no lock entry was matched.
        /// </summary>
        public async Task OpenOffline()
        {
            // Cleared first so that a key found by an earlier attempt cannot enable this one.
            KeyAvailable = false;
            if (accessLockDto != null)
            {
                // Called with Offline set to true, so the last-sync age check applies even when
                // this is the fallback from a failed server request.
                CheckPossibleAccessRight(accessLockDto.LockBarrels.ElementAt(galnerelLock.Index).AccessRights, true);
                if (KeyAvailable)
                {

                    byte[] OfflineParams = SetParametersCommand;
                    byte[] OfflineKey = UnlockCommand;
                    KeyStatusText = "Sending params to lock";
                    // Polls every 100 ms until the BLE service reports it is idle, so the
                    // parameter exchange does not overlap a poll that is already running.
                    while (bleCommunicationService.IsDeviceBusy())      // auf vollständige Übermittlung der Parameter warten
                    {
                        await Task.Delay(100);
                    }
                    
                    // The offline parameters must be accepted before the key is sent. The key
                    // is refused if this step fails.
                    if (await bleCommunicationService.ExchangeCommandAsync((byte)LockCommand.SetOfflineParameters, (byte)LockCommandFlags.None, OfflineParams))
                    {
                        // Send demand to unlock
                        byte cmdId = OfflineKey[0];
                        // The unlock command carries its command id in byte 0, and the rest is the
                        // payload. A 5-byte key gives cmdId = key[0] and a 4-byte payload. An
                        // empty key makes the array length -1 and throws, and ExecuteOpenCommand
                        // catches that.
                        byte[] data = new byte[OfflineKey.Length - 1];
                        Array.Copy(OfflineKey, 1, data, 0, OfflineKey.Length - 1);
                        KeyStatusText = "Sending key...";
                        if (await bleCommunicationService.ExchangeCommandAsync(cmdId, (byte)LockCommandFlags.OfflineEncrypted, data))
                        {
                            KeyStatusText = "";
                            await RequestLockStatusOnce();
                        }
                        else
                        {
                            await DialogService.DisplayAlertAsync("Unlock unsuccessful", "The lock could not be unlocked.", "Ok");
                        }
                    }
                    else
                    {
                        await DialogService.DisplayAlertAsync("Unlock unsuccessful", "The lock could not be unlocked.", "Ok");
                    }
                }
                else
                {
                    await DialogService.DisplayAlertAsync("No valid authorization", "The lock could not be opened because there is no valid access right.", "Ok");
                    KeyStatusText = "";
                }
            }
            
        }

        /// <summary>
        /// Reads the state once right after a key is accepted, so the "Open" animation and the
        /// OpeningPossible log follow the unlock at once instead of waiting for the next poll. It
        /// applies the same transition rules as the poll but does not update IsOpen or
        /// IsOpenString.
        /// </summary>
        public async Task RequestLockStatusOnce()
        {
            //** Request Lock Status **/
            ILockCommandPacket statusCommand = packetFactory.CreateGetStateCommand();
            // This send is outside the try block, so a BLE failure here reaches
            // ExecuteOpenCommand's catch. A parse failure below is swallowed.
            ILockCommandResponse statusResponse = await bleCommunicationService.SendCommandAsync(statusCommand);

            try
            {
                if (statusResponse != null && statusResponse.ReceivedData != null)
                {
                    var stateResponseBytes = statusResponse.ReceivedData;
                    LockResponseDataParser lockResponseDataParser = new LockResponseDataParser();
                    var getStateCommandResponseData = lockResponseDataParser.ParseGetStateCommandResponse(stateResponseBytes);
                    CanOpenString = getStateCommandResponseData.CanOpen.ToString();
                    OpenAnimation = getStateCommandResponseData.CanOpen;

                    // The baseline is the same OldLockState the poll uses, so a transition
                    // reported here is not reported again by the poll.
                    if (!OldLockState.CanOpen && getStateCommandResponseData.CanOpen)
                    {
                        AnimationRequested?.Invoke(this, new AnimationEventArgs("Open", openTime));
                        var logEntry = new AddLockAccessLogDto()
                        {
                            LockId = accessLockDto.LockId,
                            LockBarrelIndex = (byte)galnerelLock.Index,
                            AccessRightId = accessRightId,
                            Action = LockAccessAction.OpeningPossible,
                            Timestamp = DateTime.Now,
                        };
                        synchronizationService.AddLog(logEntry);
                    }
                    if (OldLockState.CanOpen && !getStateCommandResponseData.CanOpen)
                    {
                        AnimationRequested?.Invoke(this, new AnimationEventArgs("Stop", 1));
                        if (galnerelLock.IsPassiv)
                        {
                            AnimationRequested?.Invoke(this, new AnimationEventArgs("Charging", accessLockDto.CustomChargingTime.HasValue ? accessLockDto.CustomChargingTime.GetValueOrDefault() : (int?)null));
                        }
                        var logEntry = new AddLockAccessLogDto()
                        {
                            LockId = accessLockDto.LockId,
                            LockBarrelIndex = (byte)galnerelLock.Index,
                            Action = LockAccessAction.OpeningNotPossible,
                            Timestamp = DateTime.Now
                        };
                        synchronizationService.AddLog(logEntry);
                    }
                    if (!OldLockState.IsOpen && getStateCommandResponseData.IsOpen)
                    {
                        var logEntry = new AddLockAccessLogDto()
                        {
                            LockId = accessLockDto.LockId,
                            LockBarrelIndex = (byte)galnerelLock.Index,
                            Action = LockAccessAction.Opened,
                            Timestamp = DateTime.Now
                        };
                        synchronizationService.AddLog(logEntry);
                    }
                    if (OldLockState.IsOpen && !getStateCommandResponseData.IsOpen)
                    {
                        var logEntry = new AddLockAccessLogDto()
                        {
                            LockId = accessLockDto.LockId,
                            LockBarrelIndex = (byte)galnerelLock.Index,
                            Action = LockAccessAction.Locked,
                            Timestamp = DateTime.Now
                        };
                        synchronizationService.AddLog(logEntry);
                    }
                    OldLockState = getStateCommandResponseData;
                }
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Chooses the opening time for the current barrel and writes it to the lock.
        /// CustomOpeningTime is used when set, and defaultOpenTime is used when it is null or when
        /// it cannot be read at all, for example when accessLockDto is null or the index is out of
        /// range.
        /// </summary>
        public async Task SetTime()
        {
            int time;
            try
            {
                // A byte, so a custom time is in the range 0–255. For example, 15 is written as 15
                // and becomes openTime if the lock accepts it.
                byte? customOpeningTime = accessLockDto.LockBarrels.ElementAt(galnerelLock.Index).CustomOpeningTime;
                if (customOpeningTime != null)
                {
                    time = customOpeningTime.Value;
                }
                else
                {
                    time = defaultOpenTime;
                }
                
            }
            catch
            {
                time = defaultOpenTime;
            }
            // openTime changes only to a value the lock accepted. After a failed write it falls
            // back to the default, even if the barrel has a custom time.
            if (await bleCommunicationService.WriteTiming(time))
            {
                openTime = time;
            }
            else
            {
                openTime = defaultOpenTime;
            }
            
        }
        /// <summary>
        /// async void command handler. Exceptions are handled here, because they cannot reach the
        /// caller. The steps are: write the timing, pause polling, get a key from the server
        /// (online mode) or from offline keys, send parameters then key, and read the state once.
        /// </summary>
        public async void ExecuteOpenCommand()
        {
            // isBusy is checked and set on the calling thread before the first await, so a second
            // tap during an open is ignored.
            if (isBusy) return;
            isBusy = true;
            try
            {
                // SetTime runs before SendKey is set, so a poll may still read the state during
                // the timing write.
                await SetTime();
                // From here until the finally block, polls skip their state reads.
                SendKey = true;
                //Check Offline Configuration
                if (synchronizationService.OfflineModus)
                {
                    await OpenOffline();
                }
                else
                {
                    // The local offset from UTC in seconds, read from two separate clock reads and
                    // rounded to remove the small gap between them. For example, UTC+2 gives 7200
                    // and UTC-5 gives -18000.
                    var timeDiff = DateTime.Now - DateTime.UtcNow;
                    var currentDiff = Math.Round(timeDiff.TotalSeconds);

                    //Send Open Command to Server
                    byte[] SystemId = Configuration.ToByteArray(SerialNumber);
                    var requestKeyDto = new RequestKeyDto
                    {
                        LockSystemId = SystemId,
                        LockBarrelIndex = (byte)galnerelLock.Index,
                        SecondsFromUtc = currentDiff
                    };

                    KeyStatusText = "Requesting key from server";
                    // The server gets 3 seconds. RequestKeyAsync returns a timeout as a failed
                    // result, so it falls back to offline keys below.
                    var cts = new CancellationTokenSource(new TimeSpan(0, 0, 3));
                    var result = await LockAccessApi.RequestKeyAsync(requestKeyDto, cts.Token);
                    // A successful reply supplies the access right id and both commands. They are
                    // sent in the same order as in OpenOffline: parameters first, then the split
                    // key.
                    if (result.Succeeded)
                    {
                        //Send Off Config and Key via Bluetooth
                        accessRightId = result.Data.AccessRightId;
                        byte[] OfflineParams = result.Data.SetParametersCommand;
                        byte[] OfflineKey = result.Data.UnlockCommand;

                        KeyStatusText = "Sending params to lock";
                        while (bleCommunicationService.IsDeviceBusy())      // auf vollständige Übermittlung der Parameter warten
                        {
                            await Task.Delay(100);
                        }
                        
                        // The key is sent only after the lock accepts the parameters. A rejection
                        // at either step shows the same alert.
                        if (await bleCommunicationService.ExchangeCommandAsync((byte)LockCommand.SetOfflineParameters, (byte)LockCommandFlags.None, OfflineParams))
                        {
                            // Send demand to unlock
                            byte cmdId = OfflineKey[0];
                            // Splits the server's unlock command the same way as OpenOffline does,
                            // with byte 0 as command id and the rest as payload.
                            byte[] data = new byte[OfflineKey.Length - 1];
                            Array.Copy(OfflineKey, 1, data, 0, OfflineKey.Length - 1);
                            KeyStatusText = "Sending key...";
                            if (await bleCommunicationService.ExchangeCommandAsync(cmdId, (byte)LockCommandFlags.OfflineEncrypted, data))
                            {
                                KeyStatusText = "";
                                await RequestLockStatusOnce();
                            }
                            else
                            {
                                await DialogService.DisplayAlertAsync("Unlock unsuccessful", "The lock could not be unlocked.", "Ok");
                            }
                        }
                        else
                        {
                            await DialogService.DisplayAlertAsync("Unlock unsuccessful", "The lock could not be unlocked.", "Ok");
                        }
                    }
                    else
                    {
                        //No Server Connection --> Offline Keys
                        await OpenOffline();
                    }
                }
            }
            catch (Exception ex)
            {
                // Only exceptions whose message contains "133" produce an alert. Every other
                // failure, such as an empty key, a failed status read or a server exception, is
                // dropped silently.
                if (ex.Message.Contains("133")) // Gatt-Error -> Reset Blutooth
                {
                    await DialogService.DisplayAlertAsync("Bluetooth-Error", "There was a problem with the bluetooth connection (Gatt-Error 133)."+ " Please restart bluetooth.", "Retry");
                }


            }
            finally
            {
                // Cleared on every exit path, so the button and the poll reads are never left
                // blocked after a failure.
                isBusy = false;
                SendKey = false;
            }
        }

    }
}
