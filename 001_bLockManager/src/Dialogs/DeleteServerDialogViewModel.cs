/*
 * Prism dialog view model for removing saved organisations. DeleteCommand first asks with an alert
 * and calls ApplicationSettings.DeleteOrganisation only on "Yes". The dialog stays open after
 * either answer, so several entries can be removed in turn. CancelCommand closes it with null
 * parameters.
 */
using System;
using bLockManager.Services;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services;
using Prism.Services.Dialogs;

namespace bLockManager.Dialogs
{
    /// <summary>
    /// Lists the saved organisations; the one tapped is deleted, with its files, after "Yes".
    /// </summary>
    public class DeleteServerDialogViewModel : BindableBase, IDialogAware
    {
        private readonly IPageDialogService dialogService;

        public DeleteServerDialogViewModel(IPageDialogService dialogService, IApplicationSettings applicationSettings)
        {
            this.dialogService = dialogService;
            ApplicationSettings = applicationSettings;
            DeleteCommand = new DelegateCommand<OrganisationData>(OnDeleteTapped);
            // The null-conditional skips the call when nobody has subscribed to RequestClose. The
            // dialog closes with null rather than empty parameters.
            CancelCommand = new DelegateCommand(() => RequestClose?.Invoke(null));
        }

        public event Action<IDialogParameters> RequestClose;

        public IApplicationSettings ApplicationSettings { get; }
        public DelegateCommand<OrganisationData> DeleteCommand { get; }
        public DelegateCommand CancelCommand { get; }

        /// <summary>
        /// Answering "No" does nothing. The organisation stays listed and the dialog stays open.
        /// </summary>
        private async void OnDeleteTapped(OrganisationData organisation)
        {
            if (await dialogService.DisplayAlertAsync("Delete server", $"Delete {organisation.Name}?", "Yes", "No"))
            {
                ApplicationSettings.DeleteOrganisation(organisation);
            }
        }

        public bool CanCloseDialog() => true;

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
        }
    }
}
