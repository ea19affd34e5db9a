using System;
using System.Collections.ObjectModel;
using bLockManager.Data;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;

namespace bLockManager.Dialogs
{
    public class SelectUsersDialogViewModel : BindableBase, IDialogAware
    {
        public ObservableCollection<SelectableUser> Users { get; set; } = new ObservableCollection<SelectableUser>();
        public DelegateCommand<SelectableUser> SelectUser { get; }
        public DelegateCommand SelectCommand { get; }
        public DelegateCommand CancelCommand { get; }

        public SelectUsersDialogViewModel()
        {
            SelectUser = new DelegateCommand<SelectableUser>(SelectCmd);
            SelectCommand = new DelegateCommand(OnSelectTapped);
            CancelCommand = new DelegateCommand(OnCancelTapped);
        }
        private void SelectCmd(SelectableUser user)
        {
            try
            {
                user.IsSelected = !user.IsSelected;

            }
            catch
            {
            }
        }
        /// <summary>
        /// Cancel closes with empty parameters, so the caller finds no "Users" key.
        /// </summary>
        private void OnCancelTapped() => RequestClose(new DialogParameters());
        /// <summary>
        /// Confirming returns the whole Users list; the caller reads IsSelected itself.
        /// </summary>
        private void OnSelectTapped() => RequestClose(new DialogParameters {
            { "Users", Users },
        });
        public event Action<IDialogParameters> RequestClose;

        public bool CanCloseDialog() => true;

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // The caller's items are shared, so ticks change them, and confirming returns this Users.
            foreach (var user in parameters.GetValue<ObservableCollection<SelectableUser>>("Users"))
            {
                Users.Add(user);
            }
        }
    }
}
