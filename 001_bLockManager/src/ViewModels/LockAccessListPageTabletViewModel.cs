/*
 * Lists nearby locks found by the Bluetooth service and opens a chosen lock's access page. On
 * arrival it refreshes the list and starts scanning. Selecting a known lock stops the scan,
 * connects, discovers services and characteristics, and requests the lock state, retrying once. On
 * success it navigates to "LockAccessPage" with the lock and the received status. CancelPossible
 * marks a connection attempt in progress: cancelling, or leaving the page while it is set,
 * disconnects and resets the status text.
 */
using GALNEREL.BelviDor.Communication;
using GALNEREL.BelviDor.Services;
using Prism.Commands;
using Prism.Common;
using Prism.Navigation;
using Prism.Services;
using System;
using Xamarin.Forms;
using System.Windows.Input;
using bLockManager.Data;
using bLockManager.Services;
using bLockManager.Interfaces;

namespace bLockManager.ViewModels
{
    public class LockAccessListPageTabletViewModel : ViewModelBase
    {
        private CryptoService cryptoService;
        private LockCommandPacketFactory packetFactory;
        /// <summary>
        /// Set once a state request has started and cleared only by OnNavigatedTo and
        /// ExecuteCancelCommand, so a second selection cannot send another request until one of
        /// those runs.
        /// </summary>
        private bool requestStatus;
        public DelegateCommand<BleGalnerelLock> SelectLockCmd { get; }

        public IBleCommunicationService bleCommunicationService { get; }

        public ISynchronizationService synchronizationService { get; }

        /// <summary>
        /// True from the start of a connection attempt until the lock state is received, which is
        /// when disconnecting on cancel or on leaving the page is needed.
        /// </summary>
        private bool cancelPossible;
        public bool CancelPossible { get => cancelPossible; set => SetProperty(ref cancelPossible, value); }

        private string _connectionString;

        public string ConnectionString
        {
            get { return _connectionString; }
            set { SetProperty(ref _connectionString, value); }
        }

        private bool _connectionStringVisible;

        public bool ConnectionStringVisible
        {
            get { return _connectionStringVisible; }
            set { SetProperty(ref _connectionStringVisible, value); }

        }

        private ImageSource logo;

        public ImageSource Logo
        {
            get => logo;
            set => SetProperty(ref logo, value);
        }

        private bool _isRefreshing = false;
        /// <summary>
        /// Unlike the other properties, the setter raises PropertyChanged on every assignment, even
        /// when the value is unchanged.
        /// </summary>
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;
                RaisePropertyChanged();
            }
        }

        public LockAccessListPageTabletViewModel(INavigationService navigationService, IPageDialogService dialogService, IBleCommunicationService bleCommunicationService, ISynchronizationService synchronizationService)
            : base(navigationService, dialogService)
        {
            this.synchronizationService = synchronizationService;
            SelectLockCmd = new DelegateCommand<BleGalnerelLock>(SelectLock);
            this.bleCommunicationService = bleCommunicationService;
            this.cryptoService = new CryptoService();
            // Each view model builds its own crypto service and packet factory; state-request
            // packets come from this factory.
            this.packetFactory = new LockCommandPacketFactory(cryptoService, new UtcIso8601DateTimeService());
            try {
                // If the logo cannot be loaded, the exception is ignored and Logo stays null.
                Logo = ImageSource.FromFile(Configuration.LogoPath);
            } catch { }
        }

        /// <summary>
        /// Resets the connection UI and requestStatus, then restarts scanning, so returning from
        /// the access page begins a fresh search.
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


        /// <summary>
        /// Scanning always stops on leaving. A connection still in progress is dropped; one that
        /// already reached the access page has CancelPossible false and is kept.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            bleCommunicationService.StopScan();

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
        /// Unknown locks are ignored. Each stage writes its label to ConnectionString before it
        /// starts. If a stage returns false, or any exception is thrown, the attempt stops with the
        /// last label showing and CancelPossible still true, so the user can cancel.
        /// </summary>
        private async void SelectLock(BleGalnerelLock galnerelLock) 
        {
            try
            {
                if (!galnerelLock.IsKnown)
                {
                    return;
                }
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
                            ConnectionString = "Requesting status...";
                            // Guards against a second selection sending another state request
                            // while one is running or after one has finished.
                            if (!requestStatus)
                            {
                                requestStatus = true;

                                ILockCommandPacket commandPacket = packetFactory.CreateGetStateCommand();
                                ILockCommandResponse response = await bleCommunicationService.SendCommandAsync(commandPacket);
                                // On success CancelPossible is cleared before navigating, so
                                // OnNavigatedFrom keeps the connection open for the access page.
                                if (response.Successful)
                                {
                                    CancelPossible = false;
                                    var par = new NavigationParameters();
                                    par.Add("GalnerelLock", galnerelLock);
                                    par.Add("Status", response.ReceivedData);
                                    await NavigationService.NavigateAsync("LockAccessPage", par);

                                }
                                else {
                                    // A single retry uses a freshly built packet rather than
                                    // resending the first one; if it also fails, nothing else
                                    // happens and the page stays on "Requesting status...".
                                    ILockCommandPacket retryPacket = packetFactory.CreateGetStateCommand();
                                    ILockCommandResponse retryResponse = await bleCommunicationService.SendCommandAsync(retryPacket);
                                    if (retryResponse.Successful)
                                    {
                                        CancelPossible = false;
                                        var par = new NavigationParameters();
                                        par.Add("GalnerelLock", galnerelLock);
                                        par.Add("Status", retryResponse.ReceivedData);
                                        await NavigationService.NavigateAsync("LockAccessPage", par);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception) { } 
        }


        public ICommand RefreshCommand
        {
            get
            {
                // RefreshLocks is called synchronously, so IsRefreshing is set and cleared within
                // the same call.
                return new Command(() =>
                {
                    IsRefreshing = true;
                    bleCommunicationService.RefreshLocks();

                    IsRefreshing = false;
                });
            }
        }


        public DelegateCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(ExecuteCancelCommand));

        private DelegateCommand _cancelCommand;
        /// <summary>
        /// Abandons the current connection and returns to the state OnNavigatedTo sets up,
        /// including clearing requestStatus and restarting the scan.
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
