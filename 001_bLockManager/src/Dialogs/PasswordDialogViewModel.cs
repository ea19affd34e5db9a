/*
 * Backs a Prism dialog for changing the user's password, with the view bound to the three password
 * fields and two commands. Submit first checks that the repeated new password equals the new one.
 * It then sends the current and new passwords to the authentication API and shows an alert with
 * the outcome. On success, and on cancel, the dialog asks its host to close through RequestClose
 * with no parameters. On failure it stays open so the user can retry.
 */
using DraneTra.ClientLibrary;
using DraneTra.ClientLibrary.API.v0;
using DraneTra.ClientLibrary.API.v0.DTO.Authentication;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services;
using Prism.Services.Dialogs;
using System;
using System.Linq;
using System.Threading;

namespace bLockManager.Dialogs
{
    public class PasswordDialogViewModel : BindableBase, IDialogAware
    {
        IAuthenticationApi AuthenticationApi;
        IPageDialogService dialogService;
        private string _oldPW;

        public string OldPW
        {
            get { return _oldPW; }
            set { SetProperty(ref _oldPW, value); }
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

        public DelegateCommand SubmitCommand { get; }
        public DelegateCommand CancelCommand { get; }

        public event Action<IDialogParameters> RequestClose;

        public PasswordDialogViewModel(IPageDialogService dialogService, IAuthenticationApi authenticationApi)
        {
            AuthenticationApi = authenticationApi;

            SubmitCommand = new DelegateCommand(OnSubmitTapped);
            CancelCommand = new DelegateCommand(OnCancelTapped);

            this.dialogService = dialogService;
        }

        async void OnSubmitTapped()
        {
            try
            {
                // Only the confirmation is compared with the new password, so an empty new
                // password is passed to the API as it is.
                if (RePW != NewPW)
                {
                    await dialogService.DisplayAlertAsync("Error", "The passwords do not match.", "OK");
                    return;
                }
            }
            catch { }

            var changePasswordDto = new ChangePasswordDto()
            {
                CurrentPassword = OldPW,
                NewPassword = NewPW
            };

            // Passing the default token gives a token that can never be cancelled, so the dialog
            // cannot abort the request.
            ApiRequestResult apiRequestResult = await AuthenticationApi.ChangePasswordAsync(changePasswordDto, default(CancellationToken));

            if (apiRequestResult.Succeeded)
            {
                await dialogService.DisplayAlertAsync("Success", "The password was modified successfully.", "OK");
                // Closing waits until the success alert is dismissed, so the user sees the result
                // before the dialog goes away.
                RequestClose(null);
            }
            else
            {
                try
                {
                    // Shows the first message of the first validation error entry. If there is no
                    // entry or the lookup throws, the catch shows a generic message instead.
                    string message = apiRequestResult.ValidationResults.Errors.ElementAt(0).Value[0];
                    await dialogService.DisplayAlertAsync("Error", message, "Retry");
                }
                catch
                {
                    await dialogService.DisplayAlertAsync("Error", "The password could not be changed", "Retry");
                }
            }
        }

        void OnCancelTapped()
        {
            RequestClose(null);
        }

        /// <summary>
        /// Closing is always allowed, and opening and closing keep no state.
        /// </summary>
        public bool CanCloseDialog() => true;

        public void OnDialogClosed() { }

        public void OnDialogOpened(IDialogParameters parameters) { }
    }
}
