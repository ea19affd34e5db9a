// Stand-in for Prism (Prism.Forms / Prism.DryIoc.Forms), written from the app's callers: the base
// of App. On construction it creates the container, registers the built-ins (IContainerProvider,
// IPageDialogService, IDialogService, and INavigationService: a new one for each page), applies
// the platform's registrations and App.RegisterTypes, then calls App.OnInitialized.
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;
using Prism.Services.Dialogs;
using Xamarin.Forms;

namespace Prism.DryIoc
{
    public abstract class PrismApplication : Application
    {
        protected PrismApplication()
            : this(null, true)
        {
        }

        // setFormsDependencyResolver is accepted for the app's call; the app only uses
        // DependencyService.Get, which never asks the container, so nothing is done with it.
        protected PrismApplication(IPlatformInitializer initializer, bool setFormsDependencyResolver)
        {
            var container = new PrismContainer();
            ContainerImpl = container;
            container.RegisterInstance<IContainerProvider>(container);
            container.RegisterInstance<IPageDialogService>(new PageDialogService());
            container.RegisterInstance<IDialogService>(new DialogService(container));
            NavigationService = container.Resolve<INavigationService>();

            initializer?.RegisterTypes(container);
            RegisterTypes(container);
            OnInitialized();
        }

        public IContainerProvider Container => ContainerImpl;

        // Bound to the application: it works from the page on top (GoBackAsync closes a dialog first).
        public INavigationService NavigationService { get; }

        internal PrismContainer ContainerImpl { get; }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }
}
