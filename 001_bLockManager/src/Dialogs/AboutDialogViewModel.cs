/*
 * View model for an about dialog opened through Prism's dialog service. Each time the dialog opens
 * it fills the version and contact properties, and SetProperty raises change notifications so
 * bound views update. Its commands compose an email to the contact address, open the website in
 * the system browser, or close the dialog, and failures from these platform calls are swallowed.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services;
using Prism.Services.Dialogs;
using Xamarin.Essentials;
using System;
using System.Collections.Generic;

namespace bLockManager.Dialogs
{
    public class AboutDialogViewModel : BindableBase, IDialogAware
    {
        private IPageDialogService dialogService;

        public AboutDialogViewModel(IPageDialogService dialogService)
        {
            CancelCommand = new DelegateCommand(OnCancelTapped);
            this.dialogService = dialogService;
        }

        public DelegateCommand CancelCommand { get; }

        private string version;
        public string Version
        {
            get => version;
            set => SetProperty(ref version, value);
        }

        private string name;
        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        private string address;
        public string Address
        {
            get => address;
            set => SetProperty(ref address, value);
        }

        private string email;
        public string Email
        {
            get => email;
            set => SetProperty(ref email, value);
        }

        private string website;
        public string Website
        {
            get => website;
            set => SetProperty(ref website, value);
        }

        private DelegateCommand _sendMail;
        /// <summary>
        /// Created on first access and cached, so every binding gets the same command instance.
        /// </summary>
        public DelegateCommand SendMail =>
            _sendMail ?? (_sendMail = new DelegateCommand(ExecuteSendMailCommand));

        private DelegateCommand _openWebsite;
        public DelegateCommand OpenWebsite =>
            _openWebsite ?? (_openWebsite = new DelegateCommand(ExecuteOpenWebsiteCommand));

        /// <summary>
        /// The message goes only to the current Email value, and any exception from ComposeAsync is
        /// caught and ignored, so the command gives no feedback on failure.
        /// </summary>
        public async void ExecuteSendMailCommand()
        {
            try
            {
                await Xamarin.Essentials.Email.ComposeAsync(new EmailMessage { Subject = "b.lock Pro", To = new List<string>() { Email } });
            }
            catch { }
        }

        public async void ExecuteOpenWebsiteCommand()
        {
            try
            {
                // new Uri throws when Website is null or malformed, for example before the dialog
                // has opened; the empty catch absorbs that too.
                await Browser.OpenAsync(new Uri(Website), BrowserLaunchMode.SystemPreferred);
            }
            catch { }
        }

        private void OnCancelTapped()
        {
            // Passing null parameters asks Prism to close the dialog without returning any values.
            RequestClose(null);
        }

        public event Action<IDialogParameters> RequestClose;

        public bool CanCloseDialog()
        {
            // Returning true lets the dialog close at any time, including through CancelCommand.
            return true;
        }

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            try
            {
                // The values are assigned on every opening, so Email and Website stay null until
                // OnDialogOpened runs.
                Version = AppInfo.VersionString;
                Name = "Northwind Devices GmbH";
                Address = "Beispielweg 1\r\n12345 Beispielstadt";
                Email = "info@northwind.example";
                Website = "https://www.northwind.example";
            }
            catch { }
        }
    }
}
