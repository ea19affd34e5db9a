/*
 * Backs a dialog that asks the authentication service to send a new password for an e-mail address
 * within one organisation. The opener passes the organisation GUID into OnDialogOpened, and the
 * view binds Username and IsBusy. SubmitCommand builds a request from both and awaits the API
 * call. Success and exceptions each show an alert and then raise RequestClose, while a failed
 * result shows an error alert and leaves the dialog open for a retry.
 */
using bLockManager.Data;
using DraneTra.ClientLibrary.API.v0;
using DraneTra.ClientLibrary.API.v0.DTO.Authentication;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services;
using Prism.Services.Dialogs;
using System;

namespace bLockManager.Dialogs {
    public class RequestNewPasswordViewModel : BindableBase, IDialogAware
    {
        /// <summary>
        /// Raised with null parameters on success, on an exception and on cancel, so the host
        /// closes the dialog without any result data.
        /// </summary>
        public event Action<IDialogParameters> RequestClose;

        private IAuthenticationApi AuthenticationApi;

        private readonly IPageDialogService dialogService;

        private bool isBusy;
        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy , value ); }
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

        public DelegateCommand SubmitCommand { get;  }
        public DelegateCommand CancelCommand { get;  }

        public RequestNewPasswordViewModel(IPageDialogService dialogService, IAuthenticationApi authenticationApi)
        {
            this.AuthenticationApi = authenticationApi;

            SubmitCommand = new DelegateCommand(OnSubmitTapped);
            CancelCommand = new DelegateCommand(OnCancelTapped);

            this.dialogService = dialogService;

            IsBusy = false;
        }

        /// <summary>
        /// The method is async void because a DelegateCommand invokes it, so exceptions thrown
        /// inside the try are handled here instead of reaching a caller.
        /// </summary>
        private async void OnSubmitTapped()
        {
            try
            {
                // IsBusy is true only while a request is in flight; every path, including the
                // finally block, sets it back to false.
                IsBusy = true;

                ForgotPasswordDto forgotPasswordDto = new ForgotPasswordDto();
                // Guid.Parse throws when OrgaGuid is null or malformed, so the catch block handles
                // that case and closes the dialog.
                forgotPasswordDto.OrganisationGuid = Guid.Parse(OrgaGuid);
                forgotPasswordDto.Email = Username;

                var reqResult = await AuthenticationApi.ForgotPasswordAsync(forgotPasswordDto);
                if (reqResult.Succeeded)
                {
                    await dialogService.DisplayAlertAsync("Success", "A new password has been requested. If the address is valid you will receive an email shortly.", "OK");
                    IsBusy = false;
                    RequestClose(null);
                } else
                {
                    var errorMessage = Configuration.GetErrorMessage(reqResult);
                    // The generic message is used when the derived error text is null, empty or
                    // whitespace.
                    if (!string.IsNullOrWhiteSpace(errorMessage))
                    {
                        await dialogService.DisplayAlertAsync("Error", errorMessage, "Retry");
                    }
                    else
                    {
                        await dialogService.DisplayAlertAsync("Error", "A new password could not be requested", "Retry");
                    }
                }
            }
            catch (Exception)
            {
                 // Unlike a failed result, an exception closes the dialog instead of offering a
                 // retry.
                 await dialogService.DisplayAlertAsync("Error", "An error occurred during the request", "OK");
                IsBusy = false;
                RequestClose(null); 
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void OnCancelTapped()
        {
            RequestClose(null);
        }

        /// <summary>
        /// Returning true lets the host close the dialog at any time, even while a request is
        /// pending.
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
            // Stores the value passed under the "OrgaGuid" key without parsing it, so a bad value
            // only surfaces on submit.
            OrgaGuid = parameters.GetValue<string>("OrgaGuid");
        }
    }
}
