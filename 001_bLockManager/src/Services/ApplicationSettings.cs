/*
 * Keeps the list of known organisations and persists it as indented JSON in UserSettings.json
 * under the user's documents folder, with one subfolder per organisation under OrganisationData.
 * LoadSettings fills Organisations from that file, or writes the file when it is absent. It also
 * hooks each entry's PropertyChanged, so changes such as Name or IsFavorite rewrite the file
 * through SaveSettings. TryImportInvitationFile turns an encoded zip holding data.json and logo
 * files into a new OrganisationData with its own folder, replacing any entry with the same Guid
 * and ApiUrl. DeleteOrganisation removes an entry together with its folder, and the InitFailure
 * flag set by the constructor gates file work.
 */
using bLockManager.Data;
using SyveNo.Data;
using Newtonsoft.Json;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xamarin.Forms;

namespace bLockManager.Services
{
    public class ApplicationSettings : BindableBase, IApplicationSettings
    {
        private readonly string settingsFilePath;
        private readonly DirectoryInfo settingsDirectory;
        /// <summary>
        /// Parent of the per-organisation folders; each folder is named by an entry's
        /// LocalIdentifier.
        /// </summary>
        private readonly DirectoryInfo organisationDataDirectory;

        /// <summary>
        /// Serialised as the content of the file; LoadSettings clears and refills this same
        /// instance rather than replacing it.
        /// </summary>
        public ObservableCollection<OrganisationData> Organisations { get; } = new ObservableCollection<OrganisationData>();

        /// <summary>
        /// If resolving any of the paths throws, all three are left null and InitFailure is set,
        /// which makes LoadSettings and CreateOrExistsOrganisationDirectory return at once and so
        /// also blocks imports.
        /// </summary>
        public ApplicationSettings()
        {
            try
            {
                this.settingsDirectory = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
                this.settingsFilePath = Path.Combine(this.settingsDirectory.FullName, "UserSettings.json");
                this.organisationDataDirectory = new DirectoryInfo(Path.Combine(this.settingsDirectory.FullName, "OrganisationData"));
                this.InitFailure = false;
            }
            catch
            {
                this.settingsDirectory = null;
                this.settingsFilePath = null;
                this.organisationDataDirectory = null;
                this.InitFailure = true;
            }
        }

        /// <summary>
        /// Kept out of the JSON file because it describes this run's paths, not saved state.
        /// </summary>
        [JsonIgnore]
        public bool InitFailure { get; }

        public void LoadSettings()
        {
            // With no resolved paths there is nothing to read, and Organisations stays as it is.
            if (this.InitFailure) return;

            if (!File.Exists(this.settingsFilePath))
            {
                // On first run this writes the current, normally empty, list so that the file
                // exists from then on.
                this.SaveSettings();
            }
            else
            {
                // Json.NET builds a separate ApplicationSettings and each OrganisationData through
                // its constructor, and only those organisations are copied over; a malformed file
                // throws to the caller, since nothing here catches it.
                var settings = JsonConvert.DeserializeObject<ApplicationSettings>(File.ReadAllText(this.settingsFilePath));
                this.Organisations.Clear();
                foreach (var org in settings.Organisations)
                {
                    // On iOS, stored logo paths other than that fixed file name are moved under
                    // the current documents folder:
                    // /old/Documents/OrganisationData/abc/logo_main.png keeps
                    // "/OrganisationData/abc/logo_main.png", the part after the 9 letters of
                    // "Documents", appended to the current documents folder path.
                    if (Device.RuntimePlatform == "iOS" && org.LogoMainPath != null && !org.LogoMainPath.Equals("logo_galnerel_portrait.png"))
                    {
                        // If the rewrite throws, the stored path is kept unchanged.
                        try
                        {
                            var path = this.settingsDirectory.FullName;
                            var index = org.LogoMainPath.IndexOf("Documents");
                            path += org.LogoMainPath.Remove(0, index + 9);
                            org.LogoMainPath = path;
                        }
                        catch (Exception)
                        {
                            //ignore    
                        }
                    }
                    this.Organisations.Add(org);
                }

                // Only the first organisation marked as favourite keeps the flag and later ones
                // are cleared, so flags true, false, true become true, false, false.
                bool favoriteOrganisationFound = false;

                for (int i = 0; i < this.Organisations.Count; i++)
                {
                    // Subscribing before the clear below means each cleared flag raises
                    // PropertyChanged and rewrites the file.
                    this.Organisations[i].PropertyChanged += this.Organisation_PropertyChanged;

                    if (!favoriteOrganisationFound)
                    {
                        favoriteOrganisationFound = this.Organisations[i].IsFavorite;
                    }
                    else 
                    {
                        this.Organisations[i].IsFavorite = false;
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites the settings file with the current list; every exception, including a null
        /// path after InitFailure, is swallowed, so the caller never learns of a failed save.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                JsonSerializer serializer = new JsonSerializer()
                {
                    NullValueHandling = NullValueHandling.Include,
                    Formatting = Formatting.Indented
                };

                using (StreamWriter sw = new StreamWriter(this.settingsFilePath))
                using (JsonWriter writer = new JsonTextWriter(sw))
                {
                    // InitFailure is skipped by its JsonIgnore, so the file holds the
                    // Organisations array.
                    serializer.Serialize(writer, this);
                }
            }
            catch { }
        }

        /// <summary>
        /// An invite needs non-empty ApiUrl, ApiRev and HubsUrl; Guid and Name are not checked.
        /// </summary>
        private bool IsValidOrganisationInviteData(OrganisationInviteData data)
        { 
            if (data == null) return false;
            if (String.IsNullOrEmpty(data.ApiUrl)) return false;
            if (String.IsNullOrEmpty(data.ApiRev)) return false;
            if (String.IsNullOrEmpty(data.HubsUrl)) return false;
            return true;
        }

        /// <summary>
        /// Imports each path in turn and counts outcomes; an empty array gives 0 and 0, and each
        /// successful import saves the file on its own.
        /// </summary>
        public void TryImportInvitationFiles(string[] files, out int successfull, out int failed)
        {
            successfull = 0;
            failed = 0;
            foreach (string file in files)
            {
                if (this.TryImportInvitationFile(file))
                    successfull++;
                else failed++;
            }
        }

        public bool TryImportInvitationFile(string filePath)
        {
            // Fails early when paths could not be resolved or the OrganisationData folder cannot
            // be created.
            if (!this.CreateOrExistsOrganisationDirectory()) return false;
            if (!File.Exists(filePath)) return false;

            try
            {
                using MemoryStream stream = new MemoryStream();
                // The file ends with a length byte preceded by that many key bytes; the call below
                // strips them and XORs the remaining bytes with the repeating key to recover the
                // zip.
                byte[] bytes = File.ReadAllBytes(filePath);
                DataObfuscator deobfuscator = new DataObfuscator();
                bytes = deobfuscator.Deobfuscate(bytes);
                stream.Write(bytes, 0, bytes.Length);

                // Any malformed input throws from here on and becomes a false result through the
                // catch below.
                ZipArchive archive = new ZipArchive(stream);

                // Only an entry named exactly data.json at the archive root holds the invite;
                // without it the file is rejected.
                ZipArchiveEntry inviteFile = archive.Entries.FirstOrDefault(x => x.FullName == "data.json");
                if (inviteFile == null) return false;

                var serializer = new JsonSerializer();
                using var sr = new StreamReader(inviteFile.Open());
                using var reader = new JsonTextReader(sr);
                OrganisationInviteData data = serializer.Deserialize<OrganisationInviteData>(reader);
                if (data == null) return false;
                if (!this.IsValidOrganisationInviteData(data)) return false;

                // An existing entry with the same Guid and ApiUrl is replaced: its folder and
                // entry are removed first, and its favourite flag is carried over to the new entry
                // below.
                OrganisationData duplicateOrg = this.Organisations.FirstOrDefault(x => x.Guid == data.Guid && x.ApiUrl == data.ApiUrl);
                bool duplicateFavorite = duplicateOrg?.IsFavorite == true;
                if (duplicateOrg != null)
                {
                    IOTools.DeleteFolder(Path.Combine(this.organisationDataDirectory.FullName, duplicateOrg.LocalIdentifier));
                    this.Organisations.Remove(duplicateOrg);
                }

                string directory = null;
                string localIdentifier = null;
                // Picks a fresh random folder name, retrying while a folder with that name exists;
                // the name becomes LocalIdentifier.
                do
                {
                    localIdentifier = Guid.NewGuid().ToString();
                    directory = Path.Combine(this.organisationDataDirectory.FullName, localIdentifier);
                } while (Directory.Exists(directory));
                Directory.CreateDirectory(directory);

                // Extract images if any
                string extractionRoot = Path.GetFullPath(directory);
                // The trailing separator makes the prefix check below match only paths inside this
                // folder, not a sibling such as "abc1" next to "abc".
                if (!extractionRoot.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                    extractionRoot += Path.DirectorySeparatorChar;
                // Extracts entries whose name starts with logo_, ignoring case; an entry whose
                // resolved path leaves the new folder, such as logo_/../../x.png, is skipped.
                foreach (var logoEntry in archive.Entries.Where(x => x.FullName.StartsWith("logo_", StringComparison.OrdinalIgnoreCase)))
                {
                    string targetPath = Path.GetFullPath(Path.Combine(directory, logoEntry.FullName));
                    if (!targetPath.StartsWith(extractionRoot, StringComparison.Ordinal)) continue;
                    logoEntry.ExtractToFile(targetPath);
                }

                // Create OrganisationData
                var logoPath = Path.Combine(directory, "logo_main.png");
                // The logo path is set only when an entry named logo_main.png was extracted;
                // otherwise LogoMainPath is null.
                OrganisationData org = new OrganisationData(localIdentifier, data.Guid, data.Name, data.ApiUrl, data.ApiRev, data.HubsUrl,
                    data.HighlightColorLighter, data.HighlightColorLight, data.HighlightColorBase, data.HighlightColorDark, data.HighlightColorDarker, 
                    File.Exists(logoPath) ? logoPath : null,
                    data.OrganisationName, data.OrganisationAddress, data.OrganisationEmail, data.OrganisationWebsite);
                // A re-imported organisation keeps its favourite flag.
                org.IsFavorite = duplicateFavorite;
                this.Organisations.Add(org);
                // Hooked like loaded entries, so later edits to this entry are saved too.
                org.PropertyChanged += this.Organisation_PropertyChanged;

                // SaveSettings swallows its own errors, so a true result does not prove that the
                // file was written.
                this.SaveSettings();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the colour for a hex string such as "#FF0000", or null when the value is empty
        /// or Color.FromHex throws.
        /// </summary>
        private Color? ParseColor(string value)
        {
            if (!String.IsNullOrEmpty(value))
            {
                try
                {
                    return Color.FromHex(value);
                }
                catch { }
            }
            return null;
        }

        public bool CreateOrExistsOrganisationDirectory()
        {
            if (this.InitFailure) return false;

            try
            {
                // Refresh is needed because DirectoryInfo caches Exists from its first read.
                this.organisationDataDirectory.Refresh();
                if (!this.organisationDataDirectory.Exists)
                {
                    Directory.CreateDirectory(this.organisationDataDirectory.FullName);
                    this.organisationDataDirectory.Refresh();
                    // Re-read after creation for the same reason, so the result reflects the disk.
                    return this.organisationDataDirectory.Exists;
                }
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Any property change on a tracked organisation rewrites the whole settings file.
        /// </summary>
        private void Organisation_PropertyChanged(object sender, PropertyChangedEventArgs e) => this.SaveSettings();

        public void DeleteOrganisation(OrganisationData organisation)
        {
            if (organisation is null)
            {
                throw new ArgumentNullException(nameof(organisation));
            }

            // An organisation not in the list is ignored: no folder is deleted and nothing is
            // saved.
            if (!this.Organisations.Remove(organisation)) return;
            organisation.PropertyChanged -= this.Organisation_PropertyChanged;

            // The folder is found by LocalIdentifier, the name TryImportInvitationFile gave it.
            IOTools.DeleteFolder(Path.Combine(this.organisationDataDirectory.FullName, organisation.LocalIdentifier));
            this.SaveSettings();
        }
    }
}
