/*
 * Runs a Prism dialog that lets the user tick locks and select lock barrels from lists handed in
 * by the caller. When the dialog opens, it copies the caller's "Locks" and "LockList" entries into
 * its own collections. The commands then flip flags on those items. Select closes the dialog and
 * hands the LockList collection back. Cancel closes it with no parameters.
 */
using System;
using System.Collections.ObjectModel;
using bLockManager.Data;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services;
using Prism.Services.Dialogs;

namespace bLockManager.Dialogs
{
    public class SelectLocksDialogViewModel : BindableBase, IDialogAware
    {
        public ObservableCollection<TreeViewItemBase> Locks { get; set; } = new ObservableCollection<TreeViewItemBase>();
        public ObservableCollection<Grouping<SelectableLock, SelectableLockBarrel>> LockList { get; set; } = new ObservableCollection<Grouping<SelectableLock, SelectableLockBarrel>>();
        public DelegateCommand<SelectableLockBarrel> SelectLockBarrel { get; }
        public DelegateCommand<Grouping<SelectableLock, SelectableLockBarrel>> SelectLock { get; }
        public DelegateCommand SelectCommand { get; }
        public DelegateCommand CancelCommand { get; }

        public SelectLocksDialogViewModel()
        {
            SelectLockBarrel = new DelegateCommand<SelectableLockBarrel>(SelectLBCmd);
            SelectLock = new DelegateCommand<Grouping<SelectableLock, SelectableLockBarrel>>(SelectCmd);
            SelectCommand = new DelegateCommand(OnSelectTapped);
            CancelCommand = new DelegateCommand(OnCancelTapped);
        }
        private void SelectCmd(Grouping<SelectableLock, SelectableLockBarrel> lockGroup)
        {
            // A lock whose group is expanded ignores the tap. Only a collapsed group toggles its
            // key's IsChecked, so a checked and collapsed lock becomes unchecked on the next tap.
            if (lockGroup.Key.IsExpanded)
            {
                return;
            }
            try
            {
                lockGroup.Key.IsChecked = !lockGroup.Key.IsChecked;

            }
            catch
            {
            }
        }
        private void SelectLBCmd(SelectableLockBarrel lb)
        {
            try
            {
                // Each call inverts the barrel's IsSelected, so two taps restore the original
                // state.
                lb.IsSelected = !lb.IsSelected;

            }
            catch
            {
            }
        }
        /// <summary>
        /// Cancel sends an empty parameter set, so the caller finds no "LockList" entry.
        /// </summary>
        private void OnCancelTapped() => RequestClose(new DialogParameters());
        /// <summary>
        /// Select returns this dialog's own LockList under the "LockList" key, and the caller reads
        /// the toggled flags from those items.
        /// </summary>
        private void OnSelectTapped() => RequestClose(new DialogParameters {
            { "LockList", LockList },
        });
        public event Action<IDialogParameters> RequestClose;

        public bool CanCloseDialog() => true;

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // Items are appended rather than replaced, so anything already in Locks or LockList
            // stays.
            foreach(var treeItem in parameters.GetValue<ObservableCollection<TreeViewItemBase>>("Locks"))
            {
                Locks.Add(treeItem);
            }
            foreach (var lockGroup in parameters.GetValue<ObservableCollection<Grouping<SelectableLock, SelectableLockBarrel>>>("LockList"))
            {
                LockList.Add(lockGroup);
            }
            Console.WriteLine(LockList.Count);
        }
    }
}
