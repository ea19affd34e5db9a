/*
 * Shows the app version and a device identifier in a Prism dialog. When the dialog opens, it reads
 * the platform identifier through DependencyService, shortens it to DataSizes.DeviceIdSize bytes
 * and formats it as hex. Submit puts both values into an email draft, and Cancel dismisses the
 * dialog by raising RequestClose.
 */
#region

using System;
using GALNEREL.BelviDor.Defines;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services;
using Prism.Services.Dialogs;
using Xamarin.Essentials;
using Xamarin.Forms;

#endregion

namespace bLockManager.Dialogs
{
    public class DeviceDialogViewModel : BindableBase, IDialogAware
    {
        private readonly IPageDialogService dialogService;
        private string deviceID;

        private string version;

        public string Version
        {
            get => version;
            set => SetProperty(ref version, value);
        }

        public string DeviceID
        {
            get => deviceID;
            set => SetProperty(ref deviceID, value);
        }

        public DeviceDialogViewModel(IPageDialogService dialogService)
        {
            SubmitCommand = new DelegateCommand(OnSubmitTapped);
            CancelCommand = new DelegateCommand(OnCancelTapped);
            this.dialogService = dialogService;
        }

        public DelegateCommand SubmitCommand { get; }

        public DelegateCommand CancelCommand { get; }

        /// <summary>
        /// This is async void, and both catch blocks discard the error, so if the email composer
        /// cannot open, the dialog stays open with no message.
        /// </summary>
        private async void OnSubmitTapped()
        {
            try
            {
                var message = new EmailMessage
                {
                    Subject = "My b.lock Client Device ID",
                    Body = $"Application Version: {Version}{Environment.NewLine}DeviceID: {DeviceID}"
                };

                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException)
            {
                // Email is not supported on this device
            }
            catch (Exception)
            {
                // Some other exception occurred
            }
        }

        private void OnCancelTapped()
        {
            // Passing null closes the dialog without handing any parameters back to the caller.
            RequestClose.Invoke(null);
        }

        public event Action<IDialogParameters> RequestClose;

        public bool CanCloseDialog()
        {
            // Returning true lets the dialog close at any time.
            return true;
        }

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            try
            {
                // The dashes are removed before the identifier string is converted to bytes.
                var id = Data.Configuration.ToByteArray(DependencyService.Get<Services.IDeviceId>().GetIdentifier()
                    .Replace("-", ""));
                var deviceIdBytes = new byte[DataSizes.DeviceIdSize];
                // If the converted identifier is shorter than DeviceIdSize, this copy throws. The
                // empty catch then leaves DeviceID unset, but Version below is still assigned.
                Array.Copy(id, 0, deviceIdBytes, 0, DataSizes.DeviceIdSize);
                // BitConverter writes dash-separated pairs such as 0A-1B, and removing the dashes
                // gives 0A1B.
                DeviceID = BitConverter.ToString(deviceIdBytes).Replace("-", "");
            }
            catch
            {
            }

            Version = AppInfo.VersionString;
        }
    }
}
