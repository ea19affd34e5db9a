/*
 * Shows one lock barrel that arrives as the "LockBarrel" navigation parameter: OnNavigatedTo
 * copies its serial number, name, description and address into bindable properties and fills
 * AccessRightsDetails from the barrel's access rights. No server request is made; everything comes
 * from the passed LockBarrelData.
 */
using System;
using System.Collections.ObjectModel;
using bLockManager.Data;
using DraneTra.ClientLibrary.API.v0.DTO.LockAccess;
using Prism.Navigation;
using Prism.Services;

namespace bLockManager.ViewModels
{
    /// <summary>
    /// One of the user's own lock barrels with its access rights, from the offline data.
    /// </summary>
    public class UserAccessRightsDetailsViewModel : ViewModelBase
    {
        /// <summary>
        /// The barrel's serial number as a hexadecimal string without separators.
        /// </summary>
        private string systemid;
        private string name;
        private string description;
        private string address;

        /// <summary>
        /// Refilled on each navigation to the page.
        /// </summary>
        public ObservableCollection<OfflineAccessLockDto.AccessRightDto> AccessRightsDetails { get; } = new ObservableCollection<OfflineAccessLockDto.AccessRightDto>();

        public string Systemid
        {
            get => systemid;
            set => SetProperty(ref systemid, value);
        }
        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }
        public string Description
        {
            get => description;
            set => SetProperty(ref description, value);
        }
        public string Address
        {
            get => address;
            set => SetProperty(ref address, value);
        }

        public UserAccessRightsDetailsViewModel(INavigationService navigationService, IPageDialogService dialogService)
            : base(navigationService, dialogService)
        {
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            // The key must match the "LockBarrel" that UserAccessRightsListViewModel adds.
            var lockBarrel = parameters.GetValue<LockBarrelData>("LockBarrel");
            // BitConverter.ToString gives "0A-1B-FF" for the bytes 0x0A, 0x1B, 0xFF, and removing
            // the dashes gives "0A1BFF".
            Systemid = BitConverter.ToString(lockBarrel.SerialNumber).Replace("-", "");
            Name = lockBarrel.Name;
            Description = lockBarrel.Description;
            Address = lockBarrel.Address;
            // Cleared first so that returning to the page does not append the rights of the barrel
            // shown before.
            AccessRightsDetails.Clear();
            foreach (var accessRight in lockBarrel.BarrelDto.AccessRights)
            {
                AccessRightsDetails.Add(accessRight);
            }
        }
    }
}
