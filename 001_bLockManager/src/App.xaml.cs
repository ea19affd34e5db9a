/*
 * Starts and wires up the Prism/Xamarin.Forms app. Prism calls RegisterTypes before OnInitialized,
 * so the registered services, API clients, pages and dialogs exist by the time OnInitialized loads
 * settings and navigates to the authentication page. Platform entry points hand an invitation file
 * path to the settings service and announce a successful import through MessagingCenter under
 * "Import". On resume, access data is refreshed through the synchronization service.
 */
using System;
using System.IO;
using System.Linq;
using Sharpnado.HorizontalListView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism;
using Prism.DryIoc;
using Prism.Ioc;
using Prism.Services;
using Newtonsoft.Json;
using bLockManager.Services;
using bLockManager.Data;
using bLockManager.Views;
using bLockManager.ViewModels;
using bLockManager.Interfaces;
using bLockManager.Dialogs;
using DraneTra.ClientLibrary;
using DraneTra.ClientLibrary.API.v0;

namespace bLockManager
{
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Chains with a null initializer, so no platform-specific types are registered.
        /// </summary>
        public App() : this(null) { }

        /// <summary>
        /// The true flag asks the Prism base to route Xamarin.Forms dependency resolution through
        /// this container.
        /// </summary>
        public App(IPlatformInitializer initializer) : base(initializer, true) { }

        protected override async void OnInitialized()
        {
            // Turns on the experimental Shapes and Brush features before InitializeComponent loads
            // the app's XAML.
            Device.SetFlags(new [] { "Shapes_Experimental", "Brush_Experimental" });

            InitializeComponent();

            Initializer.Initialize(true, false);
            // The settings service is a singleton, so settings loaded here are the ones every
            // later resolver sees.
            Container.Resolve<IApplicationSettings>().LoadSettings();
            // The leading slash makes this an absolute navigation that replaces the stack. It
            // resolves to "/NavigationPage/AuthenticationPage", so the authentication page opens
            // inside the app's own navigation page.
            await NavigationService.NavigateAsync($"/{nameof(Views.NavigationPage)}/{nameof(AuthenticationPage)}");
        }

        /// <summary>
        /// Pages and dialogs are registered under their class names, which the navigation URIs
        /// use; each finds its view model by name. The services and the API clients are shared by
        /// all pages.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Unlike the singletons below, this one shared instance is built now rather than on
            // first resolve.
            containerRegistry.RegisterInstance<ICommunicationService>(new CommunicationService(""));
            // Each API client is registered as a singleton, so pages and services share one
            // instance per interface.
            containerRegistry.RegisterSingleton<IAuthenticationApi, AuthenticationApi>();
            containerRegistry.RegisterSingleton<IUsersApi, UsersApi>();
            containerRegistry.RegisterSingleton<ILocksApi, LocksApi>();
            containerRegistry.RegisterSingleton<IAccessRightsApi, AccessRightsApi>();
            containerRegistry.RegisterSingleton<ILockAccessApi, LockAccessApi>();
            containerRegistry.RegisterSingleton<ILockAccessLogsApi, LockAccessLogsApi>();
            containerRegistry.RegisterSingleton<IStatisticsApi, StatisticsApi>();
            containerRegistry.RegisterSingleton<ILogsApi, LogsApi>();
            containerRegistry.RegisterSingleton<IOrganisationRolesApi, OrganisationRolesApi>();

            containerRegistry.RegisterSingleton<IApplicationSettings, ApplicationSettings>();
            containerRegistry.RegisterSingleton<ISynchronizationService, SynchronizationService>();
            containerRegistry.RegisterSingleton<IStatisticService, StatisticService>();
            containerRegistry.RegisterSingleton<IBleCommunicationService, BleCommunicationService>();

            // Qualified to pick the app's own NavigationPage over the Xamarin.Forms type. Its
            // class name is the key used in the start URI.
            containerRegistry.RegisterForNavigation<Views.NavigationPage>();
            containerRegistry.RegisterForNavigation<MenuPage>();
            containerRegistry.RegisterForNavigation<AuthenticationPage>();
            containerRegistry.RegisterForNavigation<BlankPageLogin>();
            containerRegistry.RegisterForNavigation<Dashboard>();
            containerRegistry.RegisterForNavigation<HistoryPage>();
            containerRegistry.RegisterForNavigation<EventsPage>();
            containerRegistry.RegisterForNavigation<UsersPage>();
            containerRegistry.RegisterForNavigation<UserAdd>();
            containerRegistry.RegisterForNavigation<UserDetails>();
            containerRegistry.RegisterForNavigation<RolesPage>();
            containerRegistry.RegisterForNavigation<RoleAdd>();
            containerRegistry.RegisterForNavigation<RoleDetails>();
            containerRegistry.RegisterForNavigation<LocksPage>();
            containerRegistry.RegisterForNavigation<LockAdd>();
            containerRegistry.RegisterForNavigation<LockDetails>();
            containerRegistry.RegisterForNavigation<AccessRightsPage>();
            containerRegistry.RegisterForNavigation<AccessRightAdd>();
            containerRegistry.RegisterForNavigation<AccessRightDetails>();
            containerRegistry.RegisterForNavigation<AccountPage>();
            containerRegistry.RegisterForNavigation<SettingsPage>();
            containerRegistry.RegisterForNavigation<UserRolesList>();
            containerRegistry.RegisterForNavigation<UserAccessRightsList>();
            containerRegistry.RegisterForNavigation<UserAccessRightsDetails>();
            containerRegistry.RegisterForNavigation<LockAccessListPage>();
            containerRegistry.RegisterForNavigation<LockAccessListPageTablet>();
            containerRegistry.RegisterForNavigation<LockAccessPage>();

            // Dialogs are registered under their class names for use through Prism's dialog
            // service.
            containerRegistry.RegisterDialog<AboutDialog>();
            containerRegistry.RegisterDialog<AboutOrganisation>();
            containerRegistry.RegisterDialog<DeleteServerDialog>();
            containerRegistry.RegisterDialog<DeviceDialog>();
            containerRegistry.RegisterDialog<EnterKeysDialog>();
            containerRegistry.RegisterDialog<InfoDialog>();
            containerRegistry.RegisterDialog<NewPassword>();
            containerRegistry.RegisterDialog<PasswordDialog>();
            containerRegistry.RegisterDialog<RequestNewPassword>();
            containerRegistry.RegisterDialog<SelectBleLockDialog>();
            containerRegistry.RegisterDialog<SelectLocksDialog>();
            containerRegistry.RegisterDialog<SelectUsersDialog>();
        }

        /// <summary>
        /// Android entry point for an invitation file. Import failures and exceptions are both
        /// swallowed and send no message, so subscribers hear only about successes.
        /// </summary>
        public void ImportServersAndroid(string url)
        {
			try
			{
				var imported = Container.Resolve<IApplicationSettings>().TryImportInvitationFile(url);
				// MessagingCenter.Send requires a reference type, so this writes to the shared
				// Configuration object itself. Success is reset to false on every call before the
				// attempt.
				MessagingCenterObject msgObjComm = Configuration.msgObjImport;
				msgObjComm.success = false;
				if (imported == true)
				{
					msgObjComm.success = true;
					MessagingCenter.Send(msgObjComm, "Import");
					var pageDialogService = Container.Resolve<IPageDialogService>();
				}

			}
			catch (Exception ex)
			{

			}

        }
		/// <summary>
		/// Resuming never throws: a failed resolve or update is ignored.
		/// </summary>
		protected override void OnResume()
		{
			try
			{
				var synchronizationService = Container.Resolve<ISynchronizationService>();
				// Access data is refreshed only while connected; any other state leaves it as is.
				if (synchronizationService.State == SynchronizationServiceState.Connected)
				{
					synchronizationService.UpdateAccessData();
				}
			}
			catch (Exception ex)
			{ }
		}
        /// <summary>
        /// iOS entry point. A null url throws on the length check, outside the try.
        /// </summary>
        public void ImportServersIos(string url)
        {
            // A non-empty path without ".invite" is read as text into Configuration.ServerString
            // before the import. For example, ".../servers.json" is read while ".../a.invite" is
            // not. A failed read here is not caught.
            if (url.Length > 0 && !url.Contains(".invite"))
            {
                Configuration.ServerString = System.IO.File.ReadAllText(url);
            }
            // From here on the steps match the Android path: reset success, import, and send
            // "Import" only on success, swallowing any exception.
            try
            {
                var imported = Container.Resolve<IApplicationSettings>().TryImportInvitationFile(url);
                MessagingCenterObject msgObjComm = Configuration.msgObjImport;
                msgObjComm.success = false;
                if (imported == true)
                {
                    msgObjComm.success = true;
                    MessagingCenter.Send(msgObjComm, "Import");
                }

            }
            catch (Exception ex)
            {

            }

        }
    }
}
