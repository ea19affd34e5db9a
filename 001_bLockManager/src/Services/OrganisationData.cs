/*
 * Holds one organisation's connection settings (ApiUrl, ApiRev, HubsUrl), colour hex strings, logo
 * file path and contact details, as stored in the settings JSON. Name and IsFavorite go through
 * SetProperty and so raise PropertyChanged, which ApplicationSettings listens to in order to save.
 * The other setters are plain auto-properties and raise nothing. Fields without setters are filled
 * only by the constructor, which Json.NET also uses when reading the file.
 */
using Newtonsoft.Json;
using Prism.Mvvm;
using System;

namespace bLockManager.Services
{
    public class OrganisationData : BindableBase
    {
        private string name;
        private bool isFavorite;

        public OrganisationData(string localIdentifier, Guid guid, string name, string apiUrl, string apiRev, string hubsUrl, 
                                string highlightColorLighter, string highlightColorLight, string highlightColorBase, string highlightColorDark, string highlightColorDarker, 
                                string logoMainPath, string organisationName, string organisationAddress, string organisationEmail, string organisationWebsite)
        {
            // LocalIdentifier names the organisation's data folder, so it must not be null; the
            // other arguments may be null.
            this.LocalIdentifier = localIdentifier ?? throw new ArgumentNullException(nameof(localIdentifier));
            this.Guid = guid;
            this.Name = name;
            this.ApiUrl = apiUrl;
            this.ApiRev = apiRev;
            this.HubsUrl = hubsUrl;

            this.HighlightColorLighter = highlightColorLighter;
            this.HighlightColorLight = highlightColorLight;
            this.HighlightColorBase = highlightColorBase;
            this.HighlightColorDark = highlightColorDark;
            this.HighlightColorDarker = highlightColorDarker;
            this.LogoMainPath = logoMainPath;

            this.OrganisationName = organisationName;
            this.OrganisationAddress = organisationAddress;
            this.OrganisationEmail = organisationEmail;
            this.OrganisationWebsite = organisationWebsite;

            // Each new instance starts as non-favourite; the importer sets the flag afterwards for
            // a replaced entry, and Json.NET sets it from the file when loading.
            this.IsFavorite = false;
        }

        /// <summary>
        /// Name of this organisation's subfolder under OrganisationData, fixed for the object's
        /// life.
        /// </summary>
        public string LocalIdentifier { get; }
        /// <summary>
        /// Together with ApiUrl, this identifies the same organisation when it is imported again.
        /// </summary>
        public Guid Guid { get; }

        public string ApiUrl { get; }
        public string ApiRev { get; }
        public string HubsUrl { get; }

        /// <summary>
        /// Hex strings as given by the invite, stored unparsed.
        /// </summary>
        [JsonProperty("HighlightColorLighter")]
        public string HighlightColorLighter { get; set; }
        [JsonProperty("HighlightColorLight")]
        public string HighlightColorLight { get; set; }
        [JsonProperty("HighlightColorBase")]
        public string HighlightColorBase { get; set; }
        [JsonProperty("HighlightColorDark")]
        public string HighlightColorDark { get; set; }
        [JsonProperty("HighlightColorDarker")]
        public string HighlightColorDarker { get; set; }

        /// <summary>
        /// Absolute path of the extracted logo_main.png, or null when the invite had none;
        /// LoadSettings may rewrite it on iOS.
        /// </summary>
        public string LogoMainPath { get; set; }

        public string OrganisationName { get; set; }
        public string OrganisationAddress { get; set; }
        public string OrganisationEmail { get; set; }
        public string OrganisationWebsite { get; set; }

        public string Name
        {
            get { return this.name; }
            set
            {
                // SetProperty raises PropertyChanged only when the value differs, so assigning the
                // same name again causes no save.
                this.SetProperty(ref this.name, value);
            }
        }

        public bool IsFavorite 
        {
            get { return this.isFavorite; }
            set
            {
                // A real change of the flag triggers a settings save through ApplicationSettings.
                this.SetProperty(ref this.isFavorite, value);
            }
        }
    }
}
