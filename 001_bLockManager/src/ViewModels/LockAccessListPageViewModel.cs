/*
 * View model for a page that lists locks found over Bluetooth LE and opens a status connection to
 * one of them. Entering the page resets the progress text and flags, refreshes the lock list and
 * starts scanning. Picking a known lock runs a fixed chain: stop scan, connect, discover services,
 * discover characteristics, then send a get-state packet from the packet factory. If the lock
 * answers, it navigates to "LockAccessPage" with the lock and the received status.
 * ConnectionString, ConnectionStringVisible and CancelPossible show progress; cancelling or
 * leaving mid-connection disconnects and resets them.
 */
using bLockManager.Data;
using bLockManager.Interfaces;
using bLockManager.Services;
using GALNEREL.BelviDor.Communication;
using GALNEREL.BelviDor.Services;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Diagnostics;
using System.Windows.Input;
using Xamarin.Forms;

namespace bLockManager.ViewModels
{
    public class LockAccessListPageViewModel : ViewModelBase
	{
		private CryptoService cryptoService;
		/// <summary>
		/// Builds the get-state packet, using the crypto service and the date-time service given in
		/// the constructor.
		/// </summary>
		private LockCommandPacketFactory packetFactory;
		/// <summary>
		/// Set before the first status request and cleared only in OnNavigatedTo and
		/// ExecuteCancelCommand. While it is true, a later selection still connects and discovers
		/// but sends no request.
		/// </summary>
		private bool requestStatus = false;
        
        public IBleCommunicationService bleCommunicationService { get; }
        public ISynchronizationService synchronizationService { get; }

        // Only known Locks are selectable
        public DelegateCommand<BleGalnerelLock> SelectLockCmd { get; }

        public LockAccessListPageViewModel(
            INavigationService navigationService,
            IPageDialogService dialogService,
            IBleCommunicationService bleCommunicationService,
            ISynchronizationService synchronizationService) : base(navigationService, dialogService)
		{
            this.synchronizationService = synchronizationService;
            SelectLockCmd = new DelegateCommand<BleGalnerelLock>(SelectLock);
            this.bleCommunicationService = bleCommunicationService;
            cryptoService = new CryptoService();
            // The crypto service is created here, so this view model owns it and shares it only
            // with the packet factory.
            packetFactory = new LockCommandPacketFactory(cryptoService, new UtcIso8601DateTimeService());
            try
            {
                // A logo that fails to load is ignored, and Logo stays null.
                this.Logo = ImageSource.FromFile(Configuration.LogoPath);
            }
            catch (Exception){}
        }

        
        
        
        /// <summary>
        /// True from the start of a connection attempt until a status reply succeeds or the attempt
        /// is cancelled. OnNavigatedFrom reads it to decide whether to disconnect.
        /// </summary>
        private bool cancelPossible = false;
        public bool CancelPossible
        {
            get => this.cancelPossible;
            set => SetProperty(ref this.cancelPossible, value);
        }

        private string _connectionString;
        public string ConnectionString
        {
            get => this._connectionString;
            set => SetProperty(ref this._connectionString, value);
        }
        
        private bool _connectionStringVisible = false;
        public bool ConnectionStringVisible
        {
            get => this._connectionStringVisible;
            set => SetProperty(ref this._connectionStringVisible, value);
        }

        private ImageSource logo;
        public ImageSource Logo
        {
            get => this.logo;
            set => SetProperty(ref this.logo, value);
        }
        
        /// <summary>
        /// Resets all progress state, including requestStatus, so each visit starts from a fresh
        /// scan.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
		{
            ConnectionString = "Searching ...";
            bleCommunicationService.RefreshLocks();
            ConnectionStringVisible = false;
            CancelPossible = false;
            requestStatus = false;
            bleCommunicationService.StartScanHandles();
		}

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            bleCommunicationService.StopScan();
            // After a successful status reply, CancelPossible is already false, so going on to
            // LockAccessPage leaves the connection open. Leaving mid-attempt tears it down
            // instead.
            if (CancelPossible)
            {
                bleCommunicationService.Disconnect();
                ConnectionString = "Searching ...";
                bleCommunicationService.RefreshLocks();
                ConnectionStringVisible = false;
                CancelPossible = false;
            }
        }
        
        /// <summary>
        /// Runs as async void, so the try block catches all errors. If any step returns false, the
        /// method just stops. The last progress text stays shown and CancelPossible stays true, so
        /// the user can still cancel.
        /// </summary>
        private async void SelectLock(BleGalnerelLock galnerelLock)
        {
            try 
            { 
                // Locks that are not known are ignored without feedback.
                if (galnerelLock.IsKnown)
                {
                    bleCommunicationService.StopScan();
                    ConnectionString = "Connect to Device...";
                    ConnectionStringVisible = true;
                    CancelPossible = true;

                    if (await bleCommunicationService.connectToDeviceWithoutReconnect(galnerelLock.BleDevice))
                    {
                        ConnectionString = "Discover Services...";
                        if (await bleCommunicationService.DiscoverServices())
                        {
                            ConnectionString = "Discover Characteristics...";
                            if (await bleCommunicationService.DiscoverCharacteristics())
                            {
                                // Create getStateCommand
                                ConnectionString = "Requesting status...";
                                
                                if (!requestStatus)
                                {
                                    requestStatus = true;
                                    var getStateCommand = packetFactory.CreateGetStateCommand();
                                    var commandResponse = await bleCommunicationService.SendCommandAsync(getStateCommand);
                                    if (commandResponse.Successful)
                                    {
                                        // Cleared before navigating so that OnNavigatedFrom keeps
                                        // the connection for the next page.
                                        CancelPossible = false;
                                        NavigationParameters np = new NavigationParameters();
                                        np.Add("GalnerelLock", galnerelLock);
                                        np.Add("Status", commandResponse.ReceivedData);
                                        await NavigationService.NavigateAsync("LockAccessPage", np);
                                    }
                                    else
                                    {
                                        // 2. Versuch
                                        getStateCommand = packetFactory.CreateGetStateCommand();
                                        // One retry with a newly built packet. If this also fails,
                                        // nothing more happens and requestStatus stays true until
                                        // a cancel or a return to this page.
                                        commandResponse = await bleCommunicationService.SendCommandAsync(getStateCommand);
                                        if (commandResponse.Successful)
                                        {
                                            CancelPossible = false;
                                            NavigationParameters np = new NavigationParameters();
                                            np.Add("GalnerelLock", galnerelLock);
                                            np.Add("Status", commandResponse.ReceivedData);
                                            await NavigationService.NavigateAsync("LockAccessPage", np);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only written to debug output; the UI is not updated.
                Debug.WriteLine("Error in communication" + ex.Message);
            }
        }

        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get => _isRefreshing;
            // Raises the change event on every assignment, even if the value is the same, unlike
            // the SetProperty setters.
            set
            { 
                _isRefreshing = value;
                RaisePropertyChanged("IsRefreshing");
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                // Each read of RefreshCommand returns a new Command. IsRefreshing is set true and
                // then false around a synchronous RefreshLocks call.
                return new Command(() => {
                    IsRefreshing = true;
                    bleCommunicationService.RefreshLocks();
                    IsRefreshing = false;
                });
            }
        }

        private DelegateCommand _cancelCommand;
        /// <summary>
        /// Created on first access and then reused.
        /// </summary>
        public DelegateCommand CancelCommand =>
            _cancelCommand ?? (_cancelCommand = new DelegateCommand(ExecuteCancelCommand));

        /// <summary>
        /// Disconnects and then restores the same state OnNavigatedTo sets, including
        /// requestStatus, before restarting the scan.
        /// </summary>
        public void ExecuteCancelCommand()
        {
            bleCommunicationService.Disconnect();
            ConnectionString = "Searching ...";
            bleCommunicationService.RefreshLocks();
            ConnectionStringVisible = false;
            CancelPossible = false;
            requestStatus = false;
            bleCommunicationService.StartScanHandles();
        }
    }
}
