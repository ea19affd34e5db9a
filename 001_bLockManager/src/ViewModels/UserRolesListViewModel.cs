/*
 * Lists the organisation roles of the current user, copied from the user object held by the
 * synchronization service without any API call.
 */
using System;
using System.Collections.ObjectModel;
using Microsoft.Extensions.Logging;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using bLockManager.Data;
using bLockManager.Interfaces;
using DraneTra.ClientLibrary;
using DraneTra.ClientLibrary.API.v0;
using DraneTra.ClientLibrary.API.v0.DTO;
using DraneTra.ClientLibrary.API.v0.DTO.Users;

namespace bLockManager.ViewModels
{
    public class UserRolesListViewModel : ViewModelBase
    {
        public ObservableCollection<DraneTra.ClientLibrary.API.v0.DTO.Users.MeDto.OrganisationRoleDto> Roles { get; set; }
        public DraneTra.ClientLibrary.API.v0.DTO.Users.MeDto Me;
        private readonly ICurrentUser currentUser;

        public UserRolesListViewModel(
             INavigationService navigationService,
             IPageDialogService dialogService,
             ISynchronizationService synchronizationService
            )
                : base(navigationService, dialogService)
        {
            // Construction fails without a current user.
            currentUser = synchronizationService?.currentUser ?? throw new Exception("View model requires connected user");
            Roles = new ObservableCollection<MeDto.OrganisationRoleDto>();
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            Me = currentUser.me;
            // Cleared before refilling on every navigation, so returning to the page does not
            // duplicate entries.
            Roles.Clear();
            foreach (var role in Me.OrganisationRoles)
            {
                Roles.Add(role);
            }
        }
    }
}
