// Stand-in for Prism (Prism.Forms / Prism.DryIoc.Forms), written from the app's callers: dialogs
// by registered name. The dialog's view model is an IDialogAware that asks to close through
// RequestClose; the callback then gets what it passed (an empty DialogParameters for null).
using System;

namespace Prism.Services.Dialogs
{
    public interface IDialogService
    {
        void ShowDialog(string name);

        void ShowDialog(string name, Action<IDialogResult> callback);

        void ShowDialog(string name, IDialogParameters parameters);

        void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback);
    }

    public interface IDialogAware
    {
        event Action<IDialogParameters> RequestClose;

        bool CanCloseDialog();

        void OnDialogClosed();

        void OnDialogOpened(IDialogParameters parameters);
    }

    public interface IDialogResult
    {
        IDialogParameters Parameters { get; }

        Exception Exception { get; }
    }

    sealed class DialogResult : IDialogResult
    {
        internal DialogResult(IDialogParameters parameters, Exception exception)
        {
            Parameters = parameters ?? new DialogParameters();
            Exception = exception;
        }

        public IDialogParameters Parameters { get; }

        public Exception Exception { get; }
    }
}
