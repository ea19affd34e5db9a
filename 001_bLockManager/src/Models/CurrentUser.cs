/*
 * Holds the signed-in user for the pages. With opt-in serialisation, only the members marked
 * JsonProperty are written. The JsonConstructor restores the identity, and the raw MeDto comes
 * back through its private setter. Roles and privileges are not stored, so they stay empty until
 * Update is given the raw data. Every derived getter and privilege flag reads from that state.
 * CancelAll cancels the one shared token source.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using bLockManager.Interfaces;
using DraneTra.ClientLibrary.API.v0.Constants;
using DraneTra.ClientLibrary.API.v0.DTO.Users;
using Newtonsoft.Json;
using Prism.Mvvm;

namespace bLockManager.Models
{
    /// <summary>
    /// The signed-in user. Only the identity given at sign-in and the raw user data are stored
    /// as JSON; everything else is read from the raw data again by Update.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CurrentUser : BindableBase, ICurrentUser
    {
        /// <summary>
        /// One source serves the object's whole lifetime. After CancelAll, CancellationToken
        /// returns only cancelled tokens, because the source is never replaced.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Newtonsoft matches these parameter names to the stored property names, ignoring case, so
        /// renaming a parameter stops that value from being restored.
        /// </summary>
        [JsonConstructor]
        public CurrentUser(int organisationId, Guid organisationGuid, int userId, string email, bool requiresPasswordReset)
        {
            OrganisationId = organisationId;
            OrganisationGuid = organisationGuid;
            UserId = userId;
            Email = email;
            RequiresPasswordReset = requiresPasswordReset;
        }

        /// <summary>
        /// After deserialisation this raw data is back, but OrganisationRoles and Privileges stay
        /// empty until Update is called with it.
        /// </summary>
        [JsonProperty]
        public MeDto me { get; private set; }
        [JsonProperty]
        public int OrganisationId { get; }
        [JsonProperty]
        public Guid OrganisationGuid { get; }
        [JsonProperty]
        public int UserId { get; }
        [JsonProperty]
        public string Email { get; private set; }
        [JsonProperty]
        public bool RequiresPasswordReset { get; }

        public string FirstName => me?.FirstName;
        public string LastName => me?.LastName;
        /// <summary>
        /// Trim drops the spare space when one name is missing, and both missing gives an empty
        /// string.
        /// </summary>
        public string FullName => $"{FirstName} {LastName}".Trim();
        public string UserName => me?.UserName;
        /// <summary>
        /// This takes the first letters of the non-empty names, so Anna Berg gives "AB" and a last
        /// name alone gives one letter.
        /// </summary>
        public string Initials => string.Concat(new[] { FirstName, LastName }.Where(n => !string.IsNullOrEmpty(n)).Select(n => n[0]));
        public string OrganisationName => me?.Organisation?.Name;
        public string CompanyName => me?.CompanyName;
        public ObservableCollection<OrganisationRole> OrganisationRoles { get; } = new ObservableCollection<OrganisationRole>();
        public HashSet<Privilege> Privileges { get; } = new HashSet<Privilege>();
        public CancellationToken CancellationToken => cancellationTokenSource.Token;

        /// <summary>
        /// Ownership is judged by a role's type, not by any privilege.
        /// </summary>
        public bool IsOrganisationOwner => HasRoleWithType(OrganisationRoleType.Owner);

        public bool HasViewUsersPrivilege => HasPrivilege(Privilege.ViewUsers);
        public bool HasAddUserPrivilege => HasPrivilege(Privilege.AddUser);
        public bool HasRemoveUserPrivilege => HasPrivilege(Privilege.RemoveUser);
        public bool HasUpdateUserPrivilege => HasPrivilege(Privilege.UpdateUser);
        public bool HasViewOrganisationRolesPrivilege => HasPrivilege(Privilege.ViewOrganisationRoles);
        public bool HasAddOrganisationRolePrivilege => HasPrivilege(Privilege.AddOrganisationRole);
        public bool HasRemoveOrganisationRolePrivilege => HasPrivilege(Privilege.RemoveOrganisationRole);
        public bool HasUpdateOrganisationRolePrivilege => HasPrivilege(Privilege.UpdateOrganisationRole);
        public bool HasViewLocksPrivilege => HasPrivilege(Privilege.ViewLocks);
        public bool HasAddLockPrivilege => HasPrivilege(Privilege.AddLock);
        public bool HasRemoveLockPrivilege => HasPrivilege(Privilege.RemoveLock);
        public bool HasUpdateLockPrivilege => HasPrivilege(Privilege.UpdateLock);
        public bool HasViewAccessRightsPrivilege => HasPrivilege(Privilege.ViewAccessRights);
        public bool HasAddAccessRightPrivilege => HasPrivilege(Privilege.AddAccessRight);
        public bool HasRemoveAccessRightPrivilege => HasPrivilege(Privilege.RemoveAccessRight);
        public bool HasUpdateAccessRightPrivilege => HasPrivilege(Privilege.UpdateAccessRight);
        public bool HasViewAccessHistoryPrivilege => HasPrivilege(Privilege.ViewAccessHistory);
        public bool HasViewUserOrganisationRolesPrivilege => HasPrivilege(Privilege.ViewUserOrganisationRoles);
        public bool HasSetUserOrganisationRolesPrivilege => HasPrivilege(Privilege.SetUserOrganisationRoles);
        public bool HasViewLockKeysPrivilege => HasPrivilege(Privilege.ViewLockKeys);
        public bool HasUpdateLockKeysPrivilege => HasPrivilege(Privilege.UpdateLockKeys);

        /// <summary>
        /// A set lookup that is empty before Update, so every Has…Privilege flag is false until
        /// then.
        /// </summary>
        public bool HasPrivilege(Privilege privilege)
        {
            return Privileges.Contains(privilege);
        }

        public bool HasRoleWithType(OrganisationRoleType roleType)
        {
            return OrganisationRoles.Any(r => r.RoleType == roleType);
        }

        /// <summary>
        /// Rebuilds the roles and privileges from the user data and tells the UI that every
        /// property may have changed.
        /// </summary>
        public void Update(MeDto dto)
        {
            me = dto;
            // A null dto or a null Email keeps the previous address.
            Email = dto?.Email ?? Email;
            OrganisationRoles.Clear();
            Privileges.Clear();
            // A null dto or role list leaves roles and privileges cleared and empty.
            foreach (var role in dto?.OrganisationRoles ?? new List<MeDto.OrganisationRoleDto>())
            {
                OrganisationRoles.Add(new OrganisationRole(role));
                // UnionWith merges duplicates, so two roles that both grant ViewLocks leave one
                // entry.
                Privileges.UnionWith(role.Privileges ?? new List<Privilege>());
            }
            // An empty property name tells bindings that every property changed. This is needed
            // because the derived getters and privilege flags raise no notices of their own, and
            // the HashSet is not observable.
            RaisePropertyChanged(string.Empty);
        }

        public void CancelAll()
        {
            cancellationTokenSource.Cancel();
        }
    }
}
