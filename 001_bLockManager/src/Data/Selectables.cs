/*
 * Bindable wrappers that add a checked or selected flag to server DTOs for selection lists and
 * dialogs. TreeViewItemBase calls OnCheckedChanged after IsChecked changes, and SelectableLock
 * uses that hook to push its state down to its barrels. The other classes keep a DTO or copy its
 * id and name, and their IsSelected flags change independently of one another.
 */
using System.Collections.ObjectModel;
using DraneTra.ClientLibrary.API.v0.DTO.Locks;
using DraneTra.ClientLibrary.API.v0.DTO.OrganisationRoles;
using DraneTra.ClientLibrary.API.v0.DTO.Users;
using Prism.Mvvm;

namespace bLockManager.Data
{
    /// <summary>
    /// A node of a tree of checkable items; checking a node checks what is below it.
    /// </summary>
    public class TreeViewItemBase : BindableBase
    {
        private string content;
        private bool isChecked;
        private bool isEnabled;
        private bool isExpanded;

        public string Content { get => content; set => SetProperty(ref content, value); }
        /// <summary>
        /// Prism's SetProperty runs the callback only when the value really differs, so setting the
        /// same value again does not re-push it to the barrels.
        /// </summary>
        public bool IsChecked { get => isChecked; set => SetProperty(ref isChecked, value, () => OnCheckedChanged()); }
        public bool IsEnabled { get => isEnabled; set => SetProperty(ref isEnabled, value); }
        public bool IsExpanded { get => isExpanded; set => SetProperty(ref isExpanded, value); }

        protected virtual void OnCheckedChanged()
        {
        }
    }

    /// <summary>
    /// A lock in the lock selection; its barrels follow its check mark.
    /// </summary>
    public class SelectableLock : TreeViewItemBase
    {
        public LockDto Data { get; set; }
        public ObservableCollection<SelectableLockBarrel> Barrels { get; } = new ObservableCollection<SelectableLockBarrel>();

        /// <summary>
        /// The push is one way: unticking a single barrel later leaves the lock ticked. Barrels
        /// added after the lock was checked keep their own state.
        /// </summary>
        protected override void OnCheckedChanged()
        {
            foreach (var barrel in Barrels)
            {
                barrel.IsSelected = IsChecked;
            }
        }
    }

    public class SelectableLockBarrel : BindableBase
    {
        private bool isSelected;

        /// <summary>
        /// The barrel's number is only shown where the lock has several barrels.
        /// </summary>
        public SelectableLockBarrel(LockDto.LockBarrelDto lockBarrelDto, bool multiBarrel)
        {
            this.lockBarrelDto = lockBarrelDto;
            // The zero-based index is shown plus one, so barrel index 0 described "Door" shows as
            // "Door (1)".
            Description = multiBarrel ? $"{lockBarrelDto.Description} ({lockBarrelDto.Index + 1})" : lockBarrelDto.Description;
        }

        public LockDto.LockBarrelDto lockBarrelDto { get; }
        public string Description { get; }
        public bool IsSelected { get => isSelected; set => SetProperty(ref isSelected, value); }
    }

    public class SelectableUser : BindableBase
    {
        private bool isSelected;

        public SelectableUser(UserDto userDto)
        {
            this.userDto = userDto;
        }

        public UserDto userDto { get; }
        /// <summary>
        /// The name is read from the DTO on each access rather than stored.
        /// </summary>
        public string Name => $"{userDto.FirstName} {userDto.LastName}";
        public bool IsSelected { get => isSelected; set => SetProperty(ref isSelected, value); }
    }

    public class SelectableOrganisationRole : BindableBase
    {
        private bool isSelected;

        /// <summary>
        /// This constructor and the next one take two different role DTO types but fill the same Id
        /// and Name, so roles from either source give items of the same shape.
        /// </summary>
        public SelectableOrganisationRole(OrganisationRoleDto organisationRoleDto)
        {
            Id = organisationRoleDto.OrganisationRoleId;
            Name = organisationRoleDto.Name;
        }

        public SelectableOrganisationRole(UserDto.OrganisationRoleDto organisationRoleDto)
        {
            Id = organisationRoleDto.OrganisationRoleId;
            Name = organisationRoleDto.Name;
        }

        public int Id { get; }
        public string Name { get; }
        public bool IsSelected { get => isSelected; set => SetProperty(ref isSelected, value); }
    }

    public class SelectablePrivilegeInfo : BindableBase
    {
        private bool isSelected;

        public SelectablePrivilegeInfo(PrivilegeInfoDto privilegeInfoDto)
        {
            Id = privilegeInfoDto.PrivilegeId;
            Name = privilegeInfoDto.Name;
        }

        public int Id { get; }
        public string Name { get; }
        public bool IsSelected { get => isSelected; set => SetProperty(ref isSelected, value); }
    }
}
