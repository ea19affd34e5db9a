/*
 * Sits between the login screen and the main app: on arrival it navigates at once, with an
 * absolute Prism URI, to the menu page, opening HistoryPage on tablets and Dashboard on other
 * devices.
 */
using System;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace bLockManager.ViewModels
{
    public class BlankPageLoginViewModel : ViewModelBase
    {
        public BlankPageLoginViewModel(INavigationService navigationService, IPageDialogService dialogService)
           : base(navigationService, dialogService)
        {
        }

        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            if (Device.Idiom == TargetIdiom.Tablet)
            {
                // The leading slash resets the navigation stack, so the login pages are not kept
                // beneath the menu.
                await NavigationService.NavigateAsync("/MenuPage/NavigationPage/HistoryPage");
            }
            else
            {
                await NavigationService.NavigateAsync("/MenuPage/NavigationPage/Dashboard");
            }
        }
    }
}
