/*
 * Prism dialog view model that shows the selected organisation's name, address, email, website and
 * logo, copied from Configuration each time the dialog opens. Two lazily built commands let the
 * user compose an email to the organisation or open its website in the system browser. Both
 * commands discard any exception. Cancel raises RequestClose, and CanCloseDialog always lets the
 * dialog close.
 */
using bLockManager.Data;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace bLockManager.Dialogs
{
    public class AboutOrganisationViewModel : BindableBase, IDialogAware
    {
        readonly IPageDialogService dialogService;

        string name;
        public string Name
        {
            get => name;
            set { SetProperty(ref name, value); }
        }

        string address;
        public string Address
        {
            get => address;
            set { SetProperty(ref address, value); }
        }

        string email;
        public string Email
        {
            get => email;
            set { SetProperty(ref email, value); }
        }

        string website;
        public string Website
        {
            get => website;
            set { SetProperty(ref website, value); }
        }

        ImageSource logo;
        public ImageSource Logo
        {
            get => logo;
            set { SetProperty(ref logo, value); }
        }

        public DelegateCommand CancelCommand { get; }

        public AboutOrganisationViewModel(IPageDialogService dialogService)
        {
            this.CancelCommand = new DelegateCommand(this.OnCancelTapped);
            this.dialogService = dialogService;
        }

        DelegateCommand _sendMail;
        /// <summary>
        /// The command is created on first read and cached, so every binding gets the same
        /// instance.
        /// </summary>
        public DelegateCommand SendMail => _sendMail ?? (_sendMail = new DelegateCommand(ExecuteSendMailCommand));
        /// <summary>
        /// The method is async void so DelegateCommand can invoke it; the empty catch means a
        /// failed compose gives the user no message.
        /// </summary>
        public async void ExecuteSendMailCommand()
        {
            try
            {
                List<string> toRecipient = new List<string>();
                toRecipient.Add(Email);
                EmailMessage message = new EmailMessage()
                {
                    Subject = "b.lock Pro",
                    To = toRecipient
                };
                await Xamarin.Essentials.Email.ComposeAsync(message);

            }
            catch
            {
            }
        }

        DelegateCommand _openWebsite;
        public DelegateCommand OpenWebsite => _openWebsite ?? (_openWebsite = new DelegateCommand(ExecuteOpenWebsiteCommand));
        public async void ExecuteOpenWebsiteCommand()
        {
            try
            {
                // new Uri throws on a null or relative Website string, and the catch then drops
                // the call, so nothing opens.
                await Browser.OpenAsync(new Uri(Website), BrowserLaunchMode.SystemPreferred);

            }
            catch
            {
            }
        }

        void OnCancelTapped()
        {
            // Passing null returns no result parameters to whoever opened the dialog.
            RequestClose(null);
        }

        /// <summary>
        /// The Prism dialog service subscribes to this event and closes the dialog when it is
        /// raised.
        /// </summary>
        public event Action<IDialogParameters> RequestClose;

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {

        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // If a read throws, the catch leaves that property and every later one holding its
            // previous value.
            try
            {
                Address = Configuration.SelectedOrganisation.OrganisationAddress;
                Name = Configuration.SelectedOrganisation.OrganisationName;
                Website = Configuration.SelectedOrganisation.OrganisationWebsite;
                Email = Configuration.SelectedOrganisation.OrganisationEmail;
                // The logo path comes from Configuration, not from the selected organisation.
                Logo = ImageSource.FromFile(Configuration.LogoPath);
            }
            catch
            {
            }
        }
    }
}
