/*
 * Settings screen model: three commands open popup dialogs by name, one logs out through
 * MenuPageViewModel.LogoutAsync, and BioAuth mirrors the "BioAuth" preference. The preference is
 * read once in the constructor, and each change is written to both Configuration.BioAuth and the
 * stored preference.
 */
using bLockManager.Data;
using bLockManager.Interfaces;
using DraneTra.ClientLibrary.API.v0;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Prism.Services.Dialogs;
using Xamarin.Essentials;

namespace bLockManager.ViewModels
{
    /// <summary>
    /// The app's settings: the about and device dialogs, the password change, the biometric
    /// sign-in switch and logout.
    /// </summary>
    public class SettingsPageViewModel : ViewModelBase
    {
        private bool bioAuth;

        public SettingsPageViewModel(INavigationService navigationService, IPageDialogService dialogService, IDialogService popupDialogService,
            ISynchronizationService synchronizationService, IAuthenticationApi authenticationApi)
            : base(navigationService, dialogService)
        {
            // Assigned to the field, not the property, so building the view model rewrites neither
            // the preference nor Configuration; false when the preference has never been set.
            bioAuth = Preferences.Get("BioAuth", false);
            AboutCommand = new DelegateCommand(() => popupDialogService.ShowDialog("AboutDialog"));
            DeviceCommand = new DelegateCommand(() => popupDialogService.ShowDialog("DeviceDialog"));
            PWCommand = new DelegateCommand(() => popupDialogService.ShowDialog("PasswordDialog"));
            LogoutCommand = new DelegateCommand(async () => await MenuPageViewModel.LogoutAsync(synchronizationService, authenticationApi, NavigationService));
        }

        public DelegateCommand AboutCommand { get; }
        public DelegateCommand DeviceCommand { get; }
        public DelegateCommand PWCommand { get; }
        public DelegateCommand LogoutCommand { get; }

        /// <summary>
        /// Biometric sign-in; the sign-in page reads it from the preference "BioAuth".
        /// </summary>
        public bool BioAuth
        {
            get => bioAuth;
            // Only an actual change updates the in-memory Configuration and the stored preference,
            // which keeps the two in step.
            set => SetProperty(ref bioAuth, value, () =>
            {
                Configuration.BioAuth = value;
                Preferences.Set("BioAuth", value);
            });
        }
    }
}
