/*
 * Lets a user replace a temporary password from inside a Prism dialog. OnDialogOpened loads the
 * username, the temporary password, the organisation GUID and a device ID from the dialog
 * parameters into bindable properties. Submitting checks that the two new entries match and sends
 * a reset request holding the temporary and new passwords. On success it stores the new password
 * in SecureStorage and requests a token with it as a check. Every outcome shows an alert; all
 * paths except a refused reset close the dialog through RequestClose, and IsBusy is raised for the
 * length of the request.
 */
using bLockManager.Data;
using DraneTra.ClientLibrary.API.v0;
using DraneTra.ClientLibrary.API.v0.DTO.Authentication;
using GALNEREL.BelviDor.Defines;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services;
using Prism.Services.Dialogs;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace bLockManager.Dialogs
{
    public class NewPasswordViewModel : BindableBase, IDialogAware
    {
        private IAuthenticationApi AuthenticationApi;
        private IPageDialogService dialogService;

        public NewPasswordViewModel(IPageDialogService dialogService, IAuthenticationApi authenticationApi)
        {
            this.AuthenticationApi = authenticationApi;
            this.SubmitCommand = new DelegateCommand(OnSubmitTapped);
            this.CancelCommand = new DelegateCommand(OnCancelTapped);

            this.dialogService = dialogService;

            IsBusy = false;
        }

        public event Action<IDialogParameters> RequestClose;

        #region --- Public Properties ---

        private bool isBusy;

        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        private string username;

        public string Username
        {
            get { return username; }
            set { SetProperty(ref username, value); }
        }

        private string orgaGuid;

        public string OrgaGuid
        {
            get { return orgaGuid; }
            set { SetProperty(ref orgaGuid, value); }
        }

        private string password;

        public string Password
        {
            get { return password; }
            set { SetProperty(ref password, value); }
        }

        private string _newPW;

        public string NewPW
        {
            get { return _newPW; }
            set { SetProperty(ref _newPW, value); }
        }

        private string _rePW;

        public string RePW
        {
            get { return _rePW; }
            set { SetProperty(ref _rePW, value); }
        }

        private string deviceID;

        public string DeviceID
        {
            get { return deviceID; }
            set { SetProperty(ref deviceID, value); }
        }

        #endregion

        #region --- Commands ---

        public DelegateCommand SubmitCommand { get; }
        public DelegateCommand CancelCommand { get; }

        /// <summary>
        /// Runs as an async void command handler, so every awaited call is wrapped in try blocks to
        /// keep exceptions from escaping the handler.
        /// </summary>
        private async void OnSubmitTapped()
        {
            try
            {
                // The static string.Equals treats two null values as equal, so leaving both fields
                // unset passes this check.
                if (!string.Equals(RePW, NewPW))
                {
                    await dialogService.DisplayAlertAsync("Error", "The passwords do not match.", "OK");
                    return;
                }
            }
            catch { }

            try 
            {
                IsBusy = true;

                // The dashes are stripped and the result is converted to bytes, then only the
                // first DataSizes.DeviceIdSize bytes are kept. If the source holds fewer bytes,
                // Array.Copy throws, and the catch below reports the error and closes the dialog.
                var deviceId = DependencyService.Get<bLockManager.Services.IDeviceId>().GetIdentifier();
                byte[] source = Configuration.ToByteArray(deviceId.Replace("-", ""));
                byte[] devId = new byte[DataSizes.DeviceIdSize];
                Array.Copy(source, 0, devId, 0, DataSizes.DeviceIdSize);

                //reset the temporary password
                var dto = new ResetPasswordDto()
                {
                    NewPassword = NewPW,
                    TempPassword = Password,
                };

                // The reset request carries only the two passwords, so it must be authenticated
                // some other way than by these fields.
                var response = await this.AuthenticationApi.ResetPasswordAsync(dto);

                // The new password is stored under the key OrgaGuid followed by Username before
                // the test login runs, so storage holds it even when that login fails. new
                // Guid(OrgaGuid) throws on a malformed string, which also falls into the catch.
                if (response.Succeeded)
                {
                    //Update password
                    await SecureStorage.SetAsync(OrgaGuid + Username, NewPW);

                    //Test login
                    var loginResponse = await this.AuthenticationApi.RequestTokenAsync(
                    new RequestTokenDto
                    {
                        UserNameOrEmail = Username,
                        Password = NewPW,
                        OrganisationGuid = new Guid(OrgaGuid),
                        DeviceId = devId,
                    });

                    // A failed re-login still closes the dialog because the password has already
                    // changed. Only a successful login sets Configuration.ResetPW.
                    if (loginResponse.Succeeded)
                    {
                        await dialogService.DisplayAlertAsync("Success", "A new password was set successfully.", "OK");
                        Configuration.ResetPW = true;

                        IsBusy = false;
                        this.RequestClose?.Invoke(null);
                    }
                    else
                    {
                        await dialogService.DisplayAlertAsync("Error", "A new password was set successfully. The re-login failed.", "OK");

                        IsBusy = false;
                        this.RequestClose?.Invoke(null);
                    }
                }
                else
                {
                    // The dialog stays open here so that the user can edit the fields and submit
                    // again.
                    await dialogService.DisplayAlertAsync("Error", "The new password could not be set", "Retry");
                    IsBusy = false;
                }
            }
            catch
            {
                // Any exception from the device ID, the API calls, storage or the GUID parse
                // closes the dialog with no parameters.
                await dialogService.DisplayAlertAsync("Error", "An error occurred during the request", "OK");
                IsBusy = false;

                this.RequestClose?.Invoke(null);
            }
            finally
            {
                // Clears the busy flag on every exit from this block, including after exceptions.
                IsBusy = false;
            }
        }

        private void OnCancelTapped()
        {
            // Closing with null parameters gives the caller no result to inspect.
            this.RequestClose?.Invoke(null);
        }

        #endregion

        #region --- Interface IDialogAware ---

        /// <summary>
        /// The dialog can always be closed, even while a request is still running.
        /// </summary>
        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
        }

        /// <summary>
        /// These keys must match the ones the opener passes; OrgaGuid must later parse as a Guid
        /// for the test login.
        /// </summary>
        public void OnDialogOpened(IDialogParameters parameters)
        {
            Username = parameters.GetValue<string>("Username");
            Password = parameters.GetValue<string>("Password");
            OrgaGuid = parameters.GetValue<string>("OrgaGuid");
            DeviceID = parameters.GetValue<string>("DeviceID");
        }

        #endregion
    }
}
