using System.Collections.ObjectModel;

namespace bLockManager.Services
{
  /// <summary>
  /// Interface for settings service to load / save settings onto device storage.
  /// </summary>
  public interface IApplicationSettings
  {
    /// <summary>
    /// Organisations whose data is loaded from and saved to device storage.
    /// </summary>
    System.Collections.ObjectModel.ObservableCollection<OrganisationData> Organisations { get; }
    void LoadSettings();
    void SaveSettings();
    /// <summary>
    /// Imports each file in turn and reports the number that succeeded and failed, so a single bad
    /// file does not stop the rest.
    /// </summary>
    void TryImportInvitationFiles(string[] files, out int successfull, out int failed);
    bool TryImportInvitationFile(string filePath);
    void DeleteOrganisation(OrganisationData organisation);
  }
}
