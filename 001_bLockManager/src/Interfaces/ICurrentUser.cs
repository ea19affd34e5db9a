using DraneTra.ClientLibrary.API.v0.Constants;
using DraneTra.ClientLibrary.API.v0.DTO.Users;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace bLockManager.Interfaces
{
  /// <summary>
  /// Interface for singleton model containing the data from the currently logged in user.
  /// This interface is necessary to ensure that the models for the current user are always the singleton variant.
  /// </summary>
  public interface ICurrentUser : INotifyPropertyChanged
  {
    /// <summary>
    /// Raw user data as last passed to Update; the other properties are read from this object.
    /// </summary>
    MeDto me { get; }


    string Email { get; }
    string FirstName { get; }
    // the ui has to notify if the property has changed!
    string FullName { get; }
    string UserName { get; }
    string Initials { get; }
    string LastName { get; }
    /// <summary>
    /// OrganisationId and OrganisationGuid identify the same organisation of the signed-in user.
    /// </summary>
    int OrganisationId { get; }
    System.Guid OrganisationGuid { get; }
    // the ui has to notify if the property has changed!
    string OrganisationName { get; }
    string CompanyName { get; }
    System.Collections.ObjectModel. ObservableCollection<Models.OrganisationRole> OrganisationRoles { get; }
    /// <summary>
    /// Lookup table containing the set of allowed endPoints for the user.
    /// </summary>
    HashSet<Privilege> Privileges { get; }

    int UserId { get; }
    bool RequiresPasswordReset { get; }

    /// <summary>
    /// The owner flag is kept apart from Privileges, so an owner check cannot be replaced by a
    /// privilege lookup.
    /// </summary>
    bool IsOrganisationOwner { get; }

    // the ui has to notify if the property has changed!
    bool HasViewUsersPrivilege { get; }

    // the ui has to notify if the property has changed!
    bool HasAddUserPrivilege { get; }

    // the ui has to notify if the property has changed!
    bool HasRemoveUserPrivilege { get; }

    // the ui has to notify if the property has changed!
    bool HasUpdateUserPrivilege { get; }

    // the ui has to notify if the property has changed!
    bool HasViewOrganisationRolesPrivilege { get; }

    // the ui has to notify if the property has changed!
    bool HasAddOrganisationRolePrivilege { get; }

    // the ui has to notify if the property has changed!
    bool HasRemoveOrganisationRolePrivilege { get; }

    // the ui has to notify if the property has changed!
    bool HasUpdateOrganisationRolePrivilege { get; }

    // the ui has to notify if the property has changed!
    bool HasViewLocksPrivilege { get; }

    // the ui has to notify if the property has changed!
    bool HasAddLockPrivilege { get; }

    // the ui has to notify if the property has changed!
    bool HasRemoveLockPrivilege { get; }

    // the ui has to notify if the property has changed!
    bool HasUpdateLockPrivilege { get; }

    // the ui has to notify if the property has changed!
    bool HasViewAccessRightsPrivilege { get; }

    // the ui has to notify if the property has changed!
    bool HasAddAccessRightPrivilege { get; }

    // the ui has to notify if the property has changed!
    bool HasRemoveAccessRightPrivilege { get; }

    // the ui has to notify if the property has changed!
    bool HasUpdateAccessRightPrivilege { get; }

    // the ui has to notify if the property has changed!
    bool HasViewAccessHistoryPrivilege { get; }

    // the ui has to notify if the property has changed!
    bool HasViewUserOrganisationRolesPrivilege { get; }

    // the ui has to notify if the property has changed!
    bool HasSetUserOrganisationRolesPrivilege { get; }

    // the ui has to notify if the property has changed!
    bool HasViewLockKeysPrivilege { get; }

    // the ui has to notify if the property has changed!
    bool HasUpdateLockKeysPrivilege { get; }

    /// <summary>
    /// A cancellation token which can be used to cancel all tasks
    /// that should not longer be running when the user has logged out.
    /// </summary>
    CancellationToken CancellationToken { get; }


    /// <summary>
    /// Returns whether the user has the specified privilege or not.
    /// </summary>
    /// <param name="privilege">The privilege to check.</param>
    bool HasPrivilege(Privilege privilege);

    /// <summary>
    /// Returns whether the user has the specifie organisation role type (with any id) or not.
    /// If at least one available organisation role is of the specified type this method returns true.
    /// If no available organisation role is of the specified type it will return false.
    /// </summary>
    /// <param name="roleType">The organisation role type to check.</param>
    bool HasRoleWithType(OrganisationRoleType roleType);

    /// <summary>
    /// Updates the user.
    /// </summary>
    /// <param name="dto">Contains the updated user data.</param>
    void Update(MeDto dto);

    /// <summary>
    /// Cancels all assigned sync tasks.
    /// </summary>
    void CancelAll();
  }
}
