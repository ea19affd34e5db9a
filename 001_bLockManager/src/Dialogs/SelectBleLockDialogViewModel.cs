/*
 * Lets the user pick a Bluetooth lock in a Prism dialog and return it to whoever opened the
 * dialog. Choosing a lock closes the dialog with the lock under the "BleLock" key, and cancelling
 * closes it with empty parameters. A pull-to-refresh command asks the shared BLE service to reload
 * its lock list. The IsRefreshing flag shows progress while that happens.
 */
using bLockManager.Data;
using bLockManager.Services;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace bLockManager.Dialogs
{
    public class SelectBleLockDialogViewModel : BindableBase, IDialogAware
    {
        public DelegateCommand<BleGalnerelLock> SelectLockCmd { get; }

        /// <summary>
        /// Selection and cancel both raise this event, and the caller tells them apart by whether
        /// the parameters contain "BleLock".
        /// </summary>
        public event Action<IDialogParameters> RequestClose;
        private bool _isRefreshing;
        public IBleCommunicationService bleCommunicationService { get; }
        public bool IsRefreshing { get => _isRefreshing;
            set { _isRefreshing = value; 
                RaisePropertyChanged("IsRefreshing");
            }
        }
        public DelegateCommand CancelCommand { get; }

        public SelectBleLockDialogViewModel(IBleCommunicationService bleCommunicationService)
        {
            SelectLockCmd = new DelegateCommand<BleGalnerelLock>(SelectLock);
            this.bleCommunicationService = bleCommunicationService;

            CancelCommand = new DelegateCommand(OnCancelTapped);
        }

        public ICommand RefreshCommand
        {
            get
            {
                // The getter builds a new Command on each read. IsRefreshing is cleared as soon as
                // RefreshLocks returns, so the indicator stays on only while that call runs on the
                // calling thread.
                return new Command(() =>
                {
                    IsRefreshing = true;
                    bleCommunicationService.RefreshLocks();
                    IsRefreshing = false;
                });
            }
        }
        private void SelectLock(BleGalnerelLock galnerelLock)
        {
            RequestClose.Invoke(new DialogParameters
            {
                {"BleLock", galnerelLock}
            });
        }

        private void OnCancelTapped()
        {
            RequestClose.Invoke(new DialogParameters());
        }
        /// <summary>
        /// Returning true lets either command close the dialog at any time.
        /// </summary>
        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {

        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
        }
    }
}
