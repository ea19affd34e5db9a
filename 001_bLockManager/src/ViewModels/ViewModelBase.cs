using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;

namespace bLockManager.ViewModels
{
    /// <summary>
    /// Base of the page view models: the page's own navigation service, the alert service and
    /// the navigation calls, which do nothing unless a page overrides them.
    /// </summary>
    public class ViewModelBase : BindableBase, INavigationAware, IInitialize, IDestructible
    {
        public ViewModelBase(INavigationService navigationService, IPageDialogService dialogService)
        {
            NavigationService = navigationService;
            DialogService = dialogService;
        }

        protected INavigationService NavigationService { get; }
        protected IPageDialogService DialogService { get; }

        public virtual void Initialize(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        public virtual void Destroy()
        {
        }
    }
}
