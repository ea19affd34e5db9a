/*
 * Drives the login screen: it picks the organisation whose API and hub addresses and colour scheme
 * are used, signs a user in with a password or a stored biometric credential, and then moves on to
 * BlankPageLogin. Selecting an organisation, directly or through SetLastServer, sets OrgaGuid, the
 * communication service base URL, saved preferences and the app's highlight colours, and both
 * login paths rely on that state being in place first. After a successful token request the user's
 * own record is loaded, synchronisation is started, a password change may be forced through a
 * dialog, and the page navigates on. Credentials are kept in Preferences and SecureStorage under
 * keys built by joining OrgaGuid, the username and a suffix, and static Configuration fields carry
 * the signed-in state to other code.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using bLockManager.Data;
using bLockManager.Interfaces;
using bLockManager.Models;
using bLockManager.Services;
using DraneTra.ClientLibrary;
using DraneTra.ClientLibrary.API.v0;
using DraneTra.ClientLibrary.API.v0.DTO.Authentication;
using GALNEREL.BelviDor.Defines;
using Microsoft.AspNetCore.SignalR.Client;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Prism.Services.Dialogs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bLockManager.ViewModels
{
    /// <summary>
    /// Derives from ViewModelBase, which supplies the NavigationService and DialogService used
    /// below for page changes and alerts.
    /// </summary>
    public class AuthenticationPageViewModel : ViewModelBase, IDestructible
    {
        private readonly ICommunicationService communicationService;
        private readonly IAuthenticationApi authenticationApi;
        private readonly IUsersApi usersApi;
        private readonly ISynchronizationService synchronizationService;
        /// <summary>
        /// Given the signed-in user after each successful online login.
        /// </summary>
        private IStatisticService statisticService;
        private OrganisationData selectedOrganisation;
        private bool isBusy;
        private bool noOrga;
        private bool enableBioAuth;
        private bool orgaPickerVisible;
        private bool rememberMe;
        private string username;
        private string password;
        private string version;
        private string deviceID;
        private string orgaGuid;
        private string errorMessage;
        private bool errorMessageVis;
        private ImageSource logo;
        DelegateCommand _loginCommand;
        DelegateCommand _requestPWCommand;
        DelegateCommand _editServer;
        DelegateCommand _sendMail;
        DelegateCommand _bioAuth;
        private IDialogService PopupDialogService;
        /// <summary>
        /// Taken from Configuration and passed to MessagingCenter as the subscriber object for the
        /// Import message.
        /// </summary>
        MessagingCenterObject msgObjImport;
        /// <summary>
        /// Stays false while an import alert is open, so an Import message that arrives meanwhile
        /// shows no second alert and skips the refresh.
        /// </summary>
        bool displayMessage;

        public OrganisationData SelectedOrganisation
        {
            get => selectedOrganisation;
            // Prism's SetProperty runs OnSelectedOrganisationChanged only when the value really
            // changes, so assigning the same organisation again does not reapply its settings.
            set => SetProperty(ref selectedOrganisation, value, OnSelectedOrganisationChanged);
        }

        public bool IsBusy
        {
            get => isBusy;
            set => SetProperty(ref isBusy, value);
        }

        public bool NoOrga
        {
            get => noOrga;
            set => SetProperty(ref noOrga, value);
        }

        public bool EnableBioAuth
        {
            get => enableBioAuth;
            set => SetProperty(ref enableBioAuth, value);
        }

        public bool OrgaPickerVisible
        {
            get => orgaPickerVisible;
            set => SetProperty(ref orgaPickerVisible, value);
        }

        public bool RememberMe
        {
            get => rememberMe;
            // A changed flag is persisted through SetRememberMe.
            set => SetProperty(ref rememberMe, value, SetRememberMe);
        }

        public string Username
        {
            get => username;
            // Each changed username goes to SaveUsername, which stores it only while RememberMe is
            // on.
            set => SetProperty(ref username, value, SaveUsername);
        }

        public string Password
        {
            get => password;
            set => SetProperty(ref password, value);
        }

        public string Version
        {
            get => version;
            set => SetProperty(ref version, value);
        }

        public string DeviceID { 
            get => deviceID; 
            set => SetProperty(ref deviceID, value); 
        }

        public string OrgaGuid
        {
            get => orgaGuid;
            set => SetProperty(ref orgaGuid, value);
        }

        public string ErrorMessage
        {
            get => errorMessage;
            set => SetProperty(ref errorMessage, value);
        }

        public bool ErrorMessageVis
        {
            get => errorMessageVis;
            set => SetProperty(ref errorMessageVis, value);
        }

        /// <summary>
        /// Each command is created on first access and cached in its backing field.
        /// </summary>
        public DelegateCommand LoginCommand => _loginCommand ?? (_loginCommand = new DelegateCommand(ExecuteLoginCommand));
        public DelegateCommand RequestPWCommand => _requestPWCommand ?? (_requestPWCommand = new DelegateCommand(ExecuteRequestPWCommand));
        public DelegateCommand EditServer => _editServer ?? (_editServer = new DelegateCommand(ExecuteEditCommand));
        public DelegateCommand SendMail => _sendMail ?? (_sendMail = new DelegateCommand(ExecuteMailCommand));
        public DelegateCommand BioAuthCMD => _bioAuth ?? (_bioAuth = new DelegateCommand(ExecuteBioCommand));
        public IApplicationSettings ApplicationSettings { get; }

        public ImageSource Logo
        {
            get => logo;
            set => SetProperty(ref logo, value);
        }

        public AuthenticationPageViewModel(INavigationService navigationService, IDialogService popupDialogService, 
            IStatisticService statisticService, IPageDialogService dialogService, IUsersApi usersApi, IApplicationSettings applicationSettings,
            ISynchronizationService synchronizationService, ICommunicationService communicationService, IAuthenticationApi authenticationApi)
            : base(navigationService, dialogService)
        {
            ApplicationSettings = applicationSettings;
            this.communicationService = communicationService;
            this.authenticationApi = authenticationApi;
            this.synchronizationService = synchronizationService;
            this.usersApi = usersApi;
            this.statisticService = statisticService;

            PopupDialogService = popupDialogService;
            // Fixed text shown whenever ErrorMessageVis is turned on.
            ErrorMessage = "Login failed";
            OrgaPickerVisible = false;
            ErrorMessageVis = false;
            IsBusy = false;
            displayMessage = true;

            msgObjImport = Configuration.msgObjImport;

            try
            {
                // The demoOrga preference defaults to true, so the demo organisation is added on
                // the first launch only; the flag is cleared after the settings have been saved.
                if (Preferences.Get("demoOrga", true))
                {
                    // ExecuteRequestPWCommand compares against this Guid to refuse password
                    // requests for the demo organisation.
                    OrganisationData demoOrganisation = new OrganisationData("Demo-Organisation", Guid.Parse("6667498e-2199-4964-644c-08d7d19bb1df"), "Demo-Organisation", "https://lockservice.example/api", "0.1", "https://lockservice.example/hubs",
                  "#B8304B", "#97152E", "#780017", "#550011", "#300009", "logo_galnerel_portrait.png", "Example Company Ltd", "Example Street 1\r\n12345 Example City", "info@company.example", "https://www.company.example");
                    ApplicationSettings.Organisations.Add(demoOrganisation);
                    ApplicationSettings.SaveSettings();
                    Preferences.Set("demoOrga", false);
                }
            }
            catch (Exception e) { _ = e; }

            // RegisterImport is a static one-shot flag that is cleared before subscribing, so
            // later instances of this view model add no further Import handlers.
            if (Configuration.RegisterImport)
            {
                Configuration.RegisterImport = false;
                MessagingCenter.Subscribe<MessagingCenterObject>(msgObjImport, "Import", async sender =>
                {
                    try
                    {
                        // A failed import shows nothing; after a successful one SetLastServer
                        // re-evaluates the organisation list.
                        if (sender.success && displayMessage)
                        {
                            displayMessage = false;
                            await DialogService.DisplayAlertAsync("Import successful", "The file was imported successfully.", "Ok");
                            await SetLastServer();
                            displayMessage = true;
                        }
                    }
                    catch { }
                });
            }

            try
            {
                // The platform device identifier has its hyphens removed before
                // Configuration.ToByteArray turns it into bytes.
                var byteDevID = Configuration.ToByteArray(DependencyService.Get<IDeviceId>().GetIdentifier().Replace("-", ""));

                // Only the first DeviceIdSize bytes are kept, both locally and in the static
                // Configuration.DevId; if the identifier yields fewer bytes, Array.Copy throws,
                // the empty catch swallows it and DeviceID stays unset.
                byte[] bytes = new byte[DataSizes.DeviceIdSize];
                Configuration.DevId = new byte[DataSizes.DeviceIdSize];
                Array.Copy(byteDevID, 0, bytes, 0, DataSizes.DeviceIdSize);
                Array.Copy(byteDevID, 0, Configuration.DevId, 0, DataSizes.DeviceIdSize);
                // BitConverter gives text such as "0A-FF"; removing the hyphens gives "0AFF".
                DeviceID = BitConverter.ToString(bytes).Replace("-", "");
            }
            catch
            {
            }

            Version = AppInfo.VersionString;
            // A stored true changes RememberMe from false and fires SetRememberMe, but its
            // SaveUsername call returns early because Username is still null here; the saved name
            // is loaded just after.
            RememberMe = Preferences.Get("RememberMe", false);
            if (RememberMe)
            {
                Username = Preferences.Get("username", "");
            }
            else
            {
                Username = "";
            }

            // This static flag gates ExecuteBioCommand and the biometric enrolment offer in
            // ExecuteLoginCommand.
            Configuration.BioAuth = Preferences.Get("BioAuth", false);

            // Not awaited because a constructor cannot await; SetLastServer catches its own
            // exceptions.
            SetLastServer();
        }

        public override void Destroy()
        {
            
        }

        /// <summary>
        /// Runs every time the page is shown, including after a logout, and resets both the screen
        /// and the static login state.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            IsBusy = false;
            OrgaPickerVisible = false;
            ErrorMessage = "Login failed";
            ErrorMessageVis = false;
            Configuration.Polling = false;
            RememberMe = Preferences.Get("RememberMe", false);
            // Clears the password copy that the previous login left in Configuration.
            Configuration.tempPW = "";
            Configuration.BioAuth = Preferences.Get("BioAuth", false);

            // OrgaGuid is still the organisation selected before this call's SetLastServer; the
            // button is enabled only when that organisation has both a stored biometric username
            // and a stored password.
            string user = Preferences.Get(OrgaGuid + "BioUsername", "");
            string pw = await SecureStorage.GetAsync(OrgaGuid + user + "PW");
            EnableBioAuth = Configuration.BioAuth && !string.IsNullOrWhiteSpace(user) && !string.IsNullOrWhiteSpace(pw);

            if (RememberMe)
            {
                Username = Preferences.Get("username", "");
            }
            else
            {
                Username = "";
            }

            await SetLastServer();

            //try to get parameter
            var isLogout = false;
            // A missing or unreadable Logout parameter counts as false, so a normal arrival
            // prompts for biometrics while a logout does not.
            try
            {
                isLogout = parameters.GetValue<bool>("Logout");
            }
            catch { }
            if (!isLogout)
            {
                await BioAuth();
            }
        }

        /// <summary>
        /// Acts only when at least one organisation exists and biometric login is switched on.
        /// </summary>
        public async void ExecuteBioCommand()
        {
            if (ApplicationSettings.Organisations.Count > 0 && Configuration.BioAuth)
            {
                await BioAuth();
            }
        }

        /// <summary>
        /// Signs in with the biometric credential of the current organisation: the username from
        /// Preferences under OrgaGuid + "BioUsername" and the password from SecureStorage under
        /// OrgaGuid + username + "PW" (for OrgaGuid "g" and user "anna" the keys are "gBioUsername"
        /// and "gannaPW"). It returns silently if either is missing or the fingerprint prompt is
        /// not confirmed, and otherwise follows the same token, user-record and reset steps as
        /// ExecuteLoginCommand.
        /// </summary>
        public async Task BioAuth()
        {
            ErrorMessageVis = false;
            string user = Preferences.Get(OrgaGuid + "BioUsername", "");
            if (string.IsNullOrWhiteSpace(user))
            {
                return;
            }
            string pw = await SecureStorage.GetAsync(OrgaGuid + user + "PW");
            if(!string.IsNullOrWhiteSpace(pw))
            {
                var request = new AuthenticationRequestConfiguration("Login", "Use biometric authentication?");
                var fpResult = await CrossFingerprint.Current.AuthenticateAsync(request);

                if (fpResult.Authenticated)
                {
                    // Checked after the prompt: with no organisation there is no server to send
                    // the request to.
                    if (ApplicationSettings.Organisations.Count == 0)
                    {
                        return;
                    }

                    IsBusy = true;

                    // The same DeviceIdSize-byte prefix of the device identifier as in the
                    // constructor, rebuilt here instead of being read from Configuration.DevId.
                    var byteDevID = Configuration.ToByteArray(DependencyService.Get<IDeviceId>().GetIdentifier().Replace("-", ""));

                    var deviceId = new byte[DataSizes.DeviceIdSize];
                    Array.Copy(byteDevID, 0, deviceId, 0, DataSizes.DeviceIdSize);

                    Guid organisationGuid;
                    try
                    {
                        // Parsing fails for an empty or malformed OrgaGuid, and the next line
                        // throws when no organisation is selected; both end with an alert.
                        organisationGuid = Guid.Parse(OrgaGuid);
                        communicationService.BaseUrl = SelectedOrganisation.ApiUrl;
                    }
                    catch (Exception e)
                    {
                        _ = e;
                        await DialogService.DisplayAlertAsync("Login failed", "Please choose an valid organisation.", "Retry");
                        IsBusy = false;
                        return;
                    }

                    // Handed to the communication service as its token-renewal callback; it sends
                    // both tokens to the refresh endpoint and reports only whether that succeeded.
                    communicationService.TokenRefresher = async (accessToken, refreshToken, cancellationToken) =>
                    {
                        var refreshResult = await authenticationApi.RefreshAccessTokenAsync(new RefreshTokenDto
                        {
                            Token = accessToken,
                            RefreshToken = refreshToken
                        }, cancellationToken);
                        return refreshResult.Succeeded;
                    };

                    // The organisation Guid sent here is SelectedOrganisation.Guid, from which
                    // OnSelectedOrganisationChanged also sets OrgaGuid.
                    var result = await authenticationApi.RequestTokenAsync(new RequestTokenDto
                    {
                        UserNameOrEmail = user,
                        Password = pw,
                        OrganisationGuid = SelectedOrganisation.Guid,
                        DeviceId = deviceId
                    });

                    if (result.Succeeded)
                    {
                        //get user data
                        var meResult = await usersApi.GetMeAsync();
                        // If the user record cannot be loaded or has no organisation, the new
                        // tokens are dropped and the login ends without an error message.
                        if (!meResult.Succeeded)
                        {
                            authenticationApi.ClearTokens();
                            IsBusy = false;
                            return;
                        }

                        var me = meResult.Data;

                        if (me.Organisation == null)
                        {
                            authenticationApi.ClearTokens();
                            IsBusy = false;
                            return;
                        }

                        // The last argument marks a user whose token carries the access level
                        // "reset_password" and who must change the password.
                        var currentUser = new CurrentUser(me.Organisation.OrganisationId, organisationGuid, me.UserId, me.Email, result.Data.AccessLevel == "reset_password");
                        currentUser.Update(me);

                        // These static values also form the keys that SetLastServer clears when
                        // the last organisation is removed.
                        Configuration.UserGuid = OrgaGuid;
                        Configuration.Username = user;
                        synchronizationService.Start(SelectedOrganisation.HubsUrl, currentUser);

                        statisticService.setCurrentUser(currentUser);
                        // OnNavigatedTo sets this back to false when the user returns to this
                        // page.
                        Configuration.Polling = true;

                        if (result.Data.AccessLevel == "reset_password")
                        {
                            // Cleared before the dialog so a true left over from an earlier reset
                            // is not read as success; EnterNewPW completes whenever the dialog
                            // closes, and only this flag reports the outcome.
                            Configuration.ResetPW = false;

                            await EnterNewPW();

                            if (!Configuration.ResetPW)
                            {
                                await DialogService.DisplayAlertAsync("Error", "The new password was set successfully. The re-login failed. Please log in again with the new password", "OK");
                                IsBusy = false;
                                Password = "";
                                return;
                            }
                            // IsBusy stays on during this navigation and is cleared after it
                            // returns.
                            await NavigationService.NavigateAsync("BlankPageLogin");
                        }
                        else
                        {
                            IsBusy = false;

                            await NavigationService.NavigateAsync("BlankPageLogin");
                        }
                    }
                    else
                    {
                        // A refused token request only shows the error text; no alert is raised.
                        ErrorMessageVis = true;
                    }
                    IsBusy = false;
                }
            }
        }

        public void OnActivate()
        {
        }

        public override void Initialize(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// A null name is ignored; otherwise the name is stored only while RememberMe is on.
        /// </summary>
        public void SaveUsername()
        {
            if (Username == null)
            {
                return;
            }
            if (RememberMe)
            {
                Preferences.Set("username", Username);
            }
        }

        /// <summary>
        /// Applies the chosen organisation: stores its Guid and name in Preferences so
        /// SetLastServer can pick it again later, points the communication service at its API, and
        /// recolours and re-brands the page. An exception stops the remaining steps without a
        /// message.
        /// </summary>
        public void OnSelectedOrganisationChanged()
        {
            if (SelectedOrganisation != null)
            {
                try
                {
                    OrgaGuid = SelectedOrganisation.Guid.ToString();
                    Preferences.Set("OrgaGuid", OrgaGuid);
                    Preferences.Set("OrgaName", SelectedOrganisation.Name);
                    communicationService.BaseUrl = SelectedOrganisation.ApiUrl;

                    // Grey fallback for any highlight colour the organisation leaves empty or that
                    // cannot be parsed.
                    var color = Color.FromHex("#808080");

                    SetCustomColor("Scheme.Highlight.Base", SelectedOrganisation.HighlightColorBase, color);
                    SetCustomColor("Scheme.Highlight.Light", SelectedOrganisation.HighlightColorLight, color);
                    SetCustomColor("Scheme.Highlight.Lighter", SelectedOrganisation.HighlightColorLighter, color);
                    SetCustomColor("Scheme.Highlight.Dark", SelectedOrganisation.HighlightColorDark, color);
                    SetCustomColor("Scheme.Highlight.Darker", SelectedOrganisation.HighlightColorDarker, color);

                    Logo = ImageSource.FromFile(SelectedOrganisation.LogoMainPath);

                    // Static copies that let other pages use the same logo and organisation.
                    Data.Configuration.LogoPath = SelectedOrganisation.LogoMainPath;

                    Data.Configuration.SelectedOrganisation = SelectedOrganisation;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Chooses the organisation to show: a single entry is selected at once, none clears the
        /// selection and the organisation-specific state, and with several the picker is shown and
        /// the entry matching the saved OrgaGuid, and OrgaName when one is saved, is selected. If
        /// nothing matches, the previous selection stays.
        /// </summary>
        public async Task SetLastServer()
        {
            try
            {
                OrgaPickerVisible = false;
                NoOrga = false;
                if (ApplicationSettings.Organisations.Count > 1)
                {
                    OrgaPickerVisible = true;
                }

                // Returns before the saved preferences are consulted.
                if (ApplicationSettings.Organisations.Count == 1)
                {
                    SelectedOrganisation = ApplicationSettings.Organisations.ElementAt(0);
                    return;
                }

                if (ApplicationSettings.Organisations.Count == 0)
                {
                    NoOrga = true;

                    SelectedOrganisation = null;

                    // With RememberMe on, clearing Username also saves an empty name through
                    // SaveUsername. The two entries removed next are the biometric credential of
                    // the last signed-in user, addressed by the static UserGuid and Username.
                    Username = "";
                    SecureStorage.Remove("" + Configuration.UserGuid + Configuration.Username + "PW");
                    Preferences.Set("" + Configuration.UserGuid + "BioUsername", "");

                    try
                    {
                        Logo = null;
                        Data.Configuration.LogoPath = "";

                        var color = Color.FromHex("#808080");

                        SetCustomColor("Scheme.Highlight.Base", null, color);
                        SetCustomColor("Scheme.Highlight.Light", null, color);
                        SetCustomColor("Scheme.Highlight.Lighter", null, color);
                        SetCustomColor("Scheme.Highlight.Dark", null, color);
                        SetCustomColor("Scheme.Highlight.Darker", null, color);
                    }
                    catch
                    {
                    }
                }

                // The zero-organisation case also reaches this point, but the Count check skips
                // the loop.
                var guid = Preferences.Get("OrgaGuid", "");
                var name = Preferences.Get("OrgaName", "");
                if (!string.IsNullOrWhiteSpace(guid) && ApplicationSettings.Organisations.Count > 0)
                {
                    foreach (var organisation in ApplicationSettings.Organisations)
                    {
                        // Without a saved name the Guid alone decides; with a name both must
                        // match, so with saved Guid G and name "A", an entry with Guid G named "B"
                        // is skipped.
                        if (string.IsNullOrWhiteSpace(name))
                        {
                            if (!organisation.Guid.ToString().Equals(guid))
                            {
                                continue;
                            }
                            SelectedOrganisation = organisation;
                            return;
                        }
                        else if (organisation.Guid.ToString().Equals(guid) && organisation.Name.Equals(name))
                        {
                            SelectedOrganisation = organisation;
                            return;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes a colour into the application-wide resource dictionary under key: value parsed as
        /// hex, or defaultColor when value is null or empty or Color.FromHex throws; "#B8304B" is
        /// stored as that colour, null as the grey passed in.
        /// </summary>
        private void SetCustomColor(string key, string value, Color defaultColor)
        {
            Color? convertedColor = null;
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    convertedColor = Color.FromHex(value);
                }
                catch
                {
                    //use default value
                }
            }
            Application.Current.Resources[key] = convertedColor ?? defaultColor;
        }

        /// <summary>
        /// Switching the flag off keeps the saved username in Preferences; the constructor and
        /// OnNavigatedTo just skip loading it while the flag is false.
        /// </summary>
        public void SetRememberMe()
        {
            Preferences.Set("RememberMe", RememberMe);
            Configuration.RememberMe = RememberMe;
            SaveUsername();
        }

        /// <summary>
        /// Stores the typed password under OrgaGuid + Username with no suffix, apart from the
        /// biometric key ending in "PW"; the offline branch of ExecuteLoginCommand compares against
        /// this entry.
        /// </summary>
        public Task SavePassword()
        {
            return SecureStorage.SetAsync(OrgaGuid + Username, Password);
        }

        /// <summary>
        /// Turns the callback-based NewPassword dialog into an awaitable task: it completes with
        /// "success" when the dialog closes, whatever the dialog returned, and faults if ShowDialog
        /// itself throws, which rethrows at the caller's await.
        /// </summary>
        Task<string> EnterNewPW()
        {
            var dialogParams = new DialogParameters
            {
                {"Username", Username},
                {"Password", Password},
                {"OrgaGuid", OrgaGuid},
                {"DeviceID", DeviceID}
            };

            //Create a new task from inscance TaskCompletionSource
            TaskCompletionSource<string> tcs = new TaskCompletionSource<string>();
            try
            {
                try
                {
                    //try to open dialog
                    PopupDialogService.ShowDialog("NewPassword", dialogParams, dialogResult =>
                    {
                        //result will return here
                        //after doing result
                        //set result to the task
                        tcs.SetResult("success");
                    });
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.StackTrace);
                    Console.WriteLine(e.Message);
                    tcs.TrySetException(e);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
                Console.WriteLine(e.Message);
            }
            return tcs.Task;
        }

        /// <summary>
        /// Same TaskCompletionSource pattern as EnterNewPW, for the DeleteServerDialog and without
        /// parameters.
        /// </summary>
        Task<string> DeleteServers()
        {
            TaskCompletionSource<string> tcs = new TaskCompletionSource<string>();
            try
            {
                try
                {
                    //try to open dialog
                    PopupDialogService.ShowDialog("DeleteServerDialog", dialogResult =>
                    {
                        //result will return here
                        //after doing result
                        //set result to the task
                        tcs.SetResult("success");
                    });
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.StackTrace);
                    Console.WriteLine(e.Message);
                    tcs.TrySetException(e);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.StackTrace);
                Console.WriteLine(e.Message);
            }
            return tcs.Task;
        }

        /// <summary>
        /// After the delete dialog closes, SetLastServer re-reads the organisation list so picker,
        /// selection and theme reflect any removal; a faulted dialog task is swallowed and skips
        /// that refresh.
        /// </summary>
        public async void ExecuteEditCommand()
        {
            try
            {
                await DeleteServers();
                await SetLastServer();
            }
            catch(Exception)
            {
            }
        }

        private void ExecuteMailCommand()
        {
            // Opens the info dialog with no parameters.
            PopupDialogService.ShowDialog("InfoDialog");
        }

        /// <summary>
        /// Opens the password-request dialog for the current username and organisation. It needs at
        /// least one organisation, and both the demo organisation (recognised by the Guid added in
        /// the constructor) and an empty OrgaGuid are refused with an alert.
        /// </summary>
        public async void ExecuteRequestPWCommand()
        {
            if(ApplicationSettings.Organisations.Count == 0)
            {
                return;
            }
            if (SelectedOrganisation != null)
            {
                if (SelectedOrganisation.Guid.ToString().Equals("6667498e-2199-4964-644c-08d7d19bb1df"))
                {
                    await DialogService.DisplayAlertAsync("Function not supported", "This function is not supported in a demo organisation.", "OK");
                    return;
                }
            }

            if (string.IsNullOrWhiteSpace(OrgaGuid))
            {
                await DialogService.DisplayAlertAsync("Operation failed", "Please choose an valid organisation.", "Retry");
                return;
            }

            var dialogParams = new DialogParameters
            {
                {"Username", Username},
                {"OrgaGuid", OrgaGuid}
            };

            PopupDialogService.ShowDialog("RequestNewPassword", dialogParams);
        }

        /// <summary>
        /// Password login. The organisation count is checked first, then the entered fields, then
        /// OrgaGuid; each early exit clears IsBusy itself because the final assignment is not
        /// reached.
        /// </summary>
        async void ExecuteLoginCommand()
        {
            ErrorMessageVis = false;
            IsBusy = true;

            if (ApplicationSettings.Organisations.Count == 0)
            {
                IsBusy = false;
                return;
            }

            // Same identifier-to-bytes steps as in the constructor.
            var deviceIDString = DependencyService.Get<IDeviceId>().GetIdentifier();
            deviceIDString = deviceIDString.Replace("-", "");

            byte[] bytes = new byte[DataSizes.DeviceIdSize];

            try
            {
                // A failure here is swallowed, so the request still goes out with the array as
                // allocated.
                Array.Copy(Configuration.ToByteArray(deviceIDString), 0, bytes, 0, DataSizes.DeviceIdSize);
            }
            catch { }

            if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(Password))
            {
                await DialogService.DisplayAlertAsync("Login failed", "Please enter a valid Username/Password and choose an organisation.", "Retry");
                IsBusy = false;
                return;
            }

            Guid organisationGuid;
            try
            {
                organisationGuid = Guid.Parse(OrgaGuid);
                communicationService.BaseUrl = SelectedOrganisation.ApiUrl;
            }
            catch (Exception e)
            {
                _ = e;
                await DialogService.DisplayAlertAsync("Login failed", "Please choose an valid organisation.", "Retry");
                IsBusy = false;
                return;
            }

            communicationService.TokenRefresher = async (accessToken, refreshToken, cancellationToken) =>
            {
                var refreshResult = await authenticationApi.RefreshAccessTokenAsync(new RefreshTokenDto
                {
                    Token = accessToken,
                    RefreshToken = refreshToken
                }, cancellationToken);
                return refreshResult.Succeeded;
            };

            var result = await authenticationApi.RequestTokenAsync(new RequestTokenDto
            {
                UserNameOrEmail = Username,
                Password = password,
                OrganisationGuid = organisationGuid,
                DeviceId = bytes
            });

            if (result.Succeeded)
            {
                //get user data
                var meResult = await usersApi.GetMeAsync();
                if (!meResult.Succeeded)
                {
                    authenticationApi.ClearTokens();
                    IsBusy = false;
                    return;
                }

                var me = meResult.Data;

                if (me.Organisation == null)
                {
                    authenticationApi.ClearTokens();
                    IsBusy = false;
                    return;
                }

                var currentUser = new CurrentUser(me.Organisation.OrganisationId, organisationGuid, me.UserId, me.Email, result.Data.AccessLevel == "reset_password");
                currentUser.Update(me);

                Configuration.UserGuid = OrgaGuid;
                Configuration.Username = Username;
                //connect to hub
                synchronizationService.Start(SelectedOrganisation.HubsUrl, currentUser);

                statisticService.setCurrentUser(currentUser);
                // Saved only after an online success, so the offline branch below accepts just a
                // password the server once approved for this organisation and user.
                await SavePassword();
                // OnNavigatedTo clears this copy when the page is shown again.
                Configuration.tempPW = Password;
                Configuration.Polling = true;

                if (result.Data.AccessLevel == "reset_password")
                {
                    Configuration.ResetPW = false;
                    // After a successful reset the code falls through to the navigation below.
                    await EnterNewPW();

                    if (!Configuration.ResetPW)
                    {
                        await DialogService.DisplayAlertAsync("Error", "The new password was set successfully. The re-login failed. Please log in again with the new password", "OK");
                        IsBusy = false;
                        Password = "";
                        return;
                    }
                }
                else
                {
                    // Enrolment is offered only when biometric login is on and no biometric
                    // password is stored yet for this organisation and user; a confirmed prompt
                    // stores the password and username under the keys BioAuth reads.
                    if (Configuration.BioAuth && string.IsNullOrWhiteSpace(await SecureStorage.GetAsync(OrgaGuid + Username + "PW")))
                    {
                        var request = new AuthenticationRequestConfiguration("Save login?", "Would you like to use biometric authentication?");
                        var fpResult = await CrossFingerprint.Current.AuthenticateAsync(request);

                        if (fpResult.Authenticated)
                        {
                            await SecureStorage.SetAsync(OrgaGuid + Username + "PW", Password);
                            Preferences.Set(OrgaGuid + "BioUsername", Username);
                        }
                    }
                }

                await NavigationService.NavigateAsync("BlankPageLogin");
            }
            else if (result.RequestError == RequestError.Exception && await SecureStorage.GetAsync(OrgaGuid + Username) == Password)
            {
                // Without a connection to the server, a user who signed in on this device before
                // goes on with the data cached then (SavePassword kept the password for this).
                Configuration.UserGuid = OrgaGuid;
                Configuration.Username = Username;
                // No hub connection is started on this path; the synchronisation service is only
                // switched to its offline mode.
                synchronizationService.SetOfflineModus();
                await NavigationService.NavigateAsync("BlankPageLogin");
            }
            else
            {
                // Every other failure shows the "Login failed" text.
                ErrorMessageVis = true;
            }
            // Reached after the online success, offline and error paths alike.
            IsBusy = false;
        }
    }
}
