/*
 * Collects an install key and a device key as hex text in a Prism dialog and hands them back to
 * the opener. The install key can be loaded from stored preferences, the device key generated
 * randomly, or either typed. Submit checks each key's length and hex format before raising
 * RequestClose with both keys, while Cancel closes with empty parameters.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using GALNEREL.BelviDor.Defines;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services;
using Prism.Services.Dialogs;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace bLockManager.Dialogs
{
    public class EnterKeysDialogViewModel : BindableBase, IDialogAware
    {
        /// <summary>
        /// Used only by OnSubmitTapped to show validation alerts, after which the dialog stays open
        /// for another try.
        /// </summary>
        private IPageDialogService dialogService;

        private string installKey;

        public string InstallKey
        {
            get => installKey;
            set => SetProperty(ref installKey, value);
        }

        private string deviceKey;

        public string DeviceKey
        {
            get => deviceKey;
            set => SetProperty(ref deviceKey, value);
        }

        public DelegateCommand SubmitCommand { get; }
        public DelegateCommand CancelCommand { get; }

        public EnterKeysDialogViewModel(IPageDialogService dialogService)
        {
            this.SubmitCommand = new DelegateCommand(this.OnSubmitTapped);
            this.CancelCommand = new DelegateCommand(this.OnCancelTapped);
            SetInstallKey = new DelegateCommand(OnInstallKeyTapped);
            RandomKey = new DelegateCommand(OnRandomKeyTapped);
            this.dialogService = dialogService;
        }

        public DelegateCommand SetInstallKey { get; }
        public DelegateCommand RandomKey { get; }

        public void OnInstallKeyTapped()
        {
            // Preferences.Get returns string.Empty when nothing is stored under "installKey", and
            // Submit then rejects that value on its length check.
            InstallKey = Preferences.Get("installKey", string.Empty);
        }

        public void OnRandomKeyTapped()
        {
            var keyBytes = new byte[DataSizes.KeySize];
            using (var rnd = RandomNumberGenerator.Create())
            {
                rnd.GetBytes(keyBytes);
            }
            // BitConverter.ToString gives uppercase byte pairs joined by dashes, so {0x0A, 0xFF}
            // becomes "0A-FF" and then "0AFF". That is two characters per byte, so the result
            // passes Submit's 32-character check only when KeySize is 16.
            DeviceKey = BitConverter.ToString(keyBytes).Replace("-", "");
        }

        private async void OnSubmitTapped()
        {
            // DeviceKey is checked before InstallKey, so only the first failing key is reported.
            if (DeviceKey == null || DeviceKey.Length != 32)
            {
                await dialogService.DisplayAlertAsync("Error", "Please enter a valid DeviceKey with correct length.", "Retry");
                return;
            }

            if (InstallKey == null || InstallKey.Length != 32)
            {
                await dialogService.DisplayAlertAsync("Error", "Please enter a valid InstallKey with correct length.", "Retry");
                return;
            }

            try
            {
                // The converted bytes are discarded. The conversion serves only as a format check,
                // and a FormatException from either key counts as invalid input.
                ToByteArray(DeviceKey);
                ToByteArray(InstallKey);
            }
            catch (FormatException)
            {
                await dialogService.DisplayAlertAsync("Incorrect input", "Please enter a valid InstallKey and DeviceKey.", "Retry");
                return;
            }

            DialogParameters parameters = new DialogParameters();
            parameters.Add("InstallKey", InstallKey);
            parameters.Add("DeviceKey", DeviceKey);
            // Both keys are returned as the entered strings, not as converted bytes.
            this.RequestClose(parameters);
        }

        private void OnCancelTapped()
        {
            // The empty parameter set carries neither the InstallKey nor the DeviceKey entry.
            this.RequestClose(new DialogParameters());
        }

        public event Action<IDialogParameters> RequestClose;

        /// <summary>
        /// Returning true lets Prism close the dialog at any moment.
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

        public static byte[] ToByteArray(String hexString)
        {
            return Data.Configuration.ToByteArray(hexString);
        }
    }
}
