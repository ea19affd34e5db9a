/*
 * Backs an information dialog that shows the app version and a device ID and lets the user email
 * both. When the dialog opens, it takes the platform identifier, converts it to bytes, keeps the
 * first DeviceIdSize bytes and shows them as hex. Submit builds an email from the two bound
 * properties, and Cancel closes the dialog.
 */
using bLockManager.Services;
using GALNEREL.BelviDor.Defines;
using Prism.Services.Dialogs;
using System;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services;
using Xamarin.Forms;
using System.Runtime.CompilerServices;



using System.Diagnostics.CodeAnalysis;
using Xamarin.Essentials;

namespace bLockManager.Dialogs
{
    public class InfoDialogViewModel : BindableBase, IDialogAware
    {

        IPageDialogService dialogService;

        string version;
        public string Version { get => version; set => SetProperty(ref version, value); }

        string deviceID;
        public string DeviceID { get => deviceID; set => SetProperty(ref deviceID, value); }


        public InfoDialogViewModel(IPageDialogService dialogService)
        {
            SubmitCommand = new DelegateCommand(OnSubmitTapped);
            CancelCommand = new DelegateCommand(OnCancelTapped);

            this.dialogService = dialogService;
        }


        public DelegateCommand SubmitCommand { get; }

        public DelegateCommand CancelCommand { get; }

        /// <summary>
        /// Any failure to compose the email, including an unsupported email feature, is swallowed,
        /// so the tap simply does nothing.
        /// </summary>
        private async void OnSubmitTapped()
        {
            try
            {
                var message = new EmailMessage();
                message.Subject = "My b.lock Client Device ID";
                message.Body = "Application Version: " + Version + Environment.NewLine + "DeviceID: " + DeviceID;
                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException)
            {
            }
            catch (Exception)
            {
            }
        }

        private void OnCancelTapped()
        {
            // Passes null parameters, so the dialog closes with no result.
            RequestClose.Invoke(null);
        }

        public event Action<IDialogParameters> RequestClose;

        /// <summary>
        /// Closing is never blocked.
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
            try
            {

            // Array.Copy below needs data to hold at least DeviceIdSize bytes; otherwise it
            // throws, and the catch leaves DeviceID unset.
            var data = Data.Configuration.ToByteArray(DependencyService.Get<IDeviceId>().GetIdentifier().Replace("-", ""));
            byte[] newBytes = new byte[DataSizes.DeviceIdSize];
            Array.Copy(data, 0, newBytes, 0, DataSizes.DeviceIdSize);
            // For example, the bytes 0x0A and 0xFF become "0A-FF" and then "0AFF".
            DeviceID = BitConverter.ToString(newBytes).Replace("-", "");

            }
            catch
            {

            }

            // Set outside the try, so the version still shows when the device ID lookup fails.
            Version = AppInfo.VersionString;
   
        }
    }
}
