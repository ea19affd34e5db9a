/*
 * Turns change-tracking data (who created and who last updated a record, and when) into display
 * strings that detail view models inherit and bind. UpdateChangeTrackingData is the single entry
 * point. It builds a display name for each user, stores the raw UTC dates and formats them with
 * the configured culture.
 */
using Prism.Navigation;
using Prism.Services;
using static DraneTra.ClientLibrary.API.v0.DTO.ChangeTrackingDto;
using System;
using bLockManager.Data;

namespace bLockManager.ViewModels
{
    public class DetailsBaseViewModel : ViewModelBase
    {
        /// <summary>
        /// The four string properties notify on change, while the two UTC properties do not.
        /// </summary>
        public string CreatedByBase { get => createdBy; set => SetProperty(ref createdBy, value); }
        public string UpdatedByBase { get => updatedBy; set => SetProperty(ref updatedBy, value); }
        public string CreatedOnString { get => createdOnString; set => SetProperty(ref createdOnString, value); }
        public string UpdatedOnString { get => updatedOnString; set => SetProperty(ref updatedOnString, value); }
        public DateTime? UpdatedOnUtcBase { get; set; }
        public DateTime? CreatedOnUtcBase { get; set; }

        string createdBy = "";
        string updatedBy = "";
        string createdOnString = "";
        string updatedOnString = "";

        public DetailsBaseViewModel(INavigationService navigationService, IPageDialogService dialogService) : base(navigationService, dialogService)
        {
        }

        /// <summary>
        /// A null user leaves that name property unchanged. The dates are always overwritten.
        /// </summary>
        public void UpdateChangeTrackingData(ChangeTrackingUserDto CreatedBy, DateTime? CreatedOnUtc, ChangeTrackingUserDto UpdatedBy, DateTime? UpdatedOnUtc)
        {
            if (CreatedBy != null)
            {
                string completeNameCreated = "";
                completeNameCreated += CreatedBy.FirstName;
                if (!string.IsNullOrWhiteSpace(completeNameCreated)) //There would the space be invisible, that's why string.IsNullOrWhiteSpace
                {
                    completeNameCreated += " ";
                }
                // Example: first name "A" and last name "B" give "A B". A missing first name gives
                // just "B".
                completeNameCreated += CreatedBy.LastName;
                // When both name parts are empty or whitespace, the email is shown instead.
                if (string.IsNullOrWhiteSpace(completeNameCreated))
                {
                    completeNameCreated = CreatedBy.Email;
                }
                CreatedByBase = completeNameCreated;
            }
            if (UpdatedBy != null)
            {
                string completeNameUpdated = "";
                completeNameUpdated += UpdatedBy.FirstName;
                if (!string.IsNullOrWhiteSpace(completeNameUpdated)) //There would the space be invisible, that's why string.IsNullOrWhiteSpace
                {
                    completeNameUpdated += " ";
                }
                completeNameUpdated += UpdatedBy.LastName;
                if (string.IsNullOrWhiteSpace(completeNameUpdated))
                {
                    completeNameUpdated = UpdatedBy.Email;
                }
                UpdatedByBase = completeNameUpdated;
            }
            CreatedOnUtcBase = CreatedOnUtc;
            UpdatedOnUtcBase = UpdatedOnUtc;

            try
            {
                // "G" is the general date pattern with long time. A null date sets the string to
                // null rather than "". A formatting exception is swallowed, and if it happens on
                // the first line, UpdatedOnString keeps its old value.
                CreatedOnString = CreatedOnUtc?.ToString("G", Configuration.cultureInfo);
                UpdatedOnString = UpdatedOnUtc?.ToString("G", Configuration.cultureInfo);
            }
            catch
            {
            }
        }
    }
}
