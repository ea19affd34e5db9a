// Stand-in for Prism (Prism.Forms / Prism.DryIoc.Forms), written from the app's callers: showing a
// dialog. The registered view (a Xamarin.Forms View such as a Frame) is created and given its view
// model (registered, else by name), RequestClose is subscribed, OnDialogOpened is called, and the
// view is shown modally as the Content of a DialogPage pushed on the main page's Navigation. On
// RequestClose, if CanCloseDialog(), that page is popped, OnDialogClosed is called, then the
// callback. The phone's back button on the page (SendBackButtonPressed) asks to close with null.
// A dialog that cannot be created reaches the callback as a result with its Exception.
using System;
using System.Linq;
using Prism.Ioc;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.Services.Dialogs
{
    sealed class DialogService : IDialogService
    {
        readonly PrismContainer container;

        internal DialogService(PrismContainer container)
        {
            this.container = container;
        }

        public void ShowDialog(string name) => ShowDialog(name, null, null);

        public void ShowDialog(string name, Action<IDialogResult> callback) => ShowDialog(name, null, callback);

        public void ShowDialog(string name, IDialogParameters parameters) => ShowDialog(name, parameters, null);

        public void ShowDialog(string name, IDialogParameters parameters, Action<IDialogResult> callback)
        {
            View view;
            IDialogAware dialog;
            INavigation navigation;
            try
            {
                navigation = Application.Current?.MainPage?.Navigation
                    ?? throw new InvalidOperationException("there is no main page to show it on");
                view = container.CreateDialogView(name);
                ViewModelLocator.AutowireIfNeeded(view);
                dialog = view.BindingContext as IDialogAware
                    ?? throw new InvalidOperationException($"its view model is not an {nameof(IDialogAware)}");
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"Prism stand-in: dialog '{name}' cannot be shown: {e.Message}");
                callback?.Invoke(new DialogResult(null, e));
                return;
            }

            var page = new DialogPage { Content = view };
            var closed = false;
            Action<IDialogParameters> requestClose = null;
            requestClose = result =>
            {
                if (closed || !dialog.CanCloseDialog())
                {
                    return;
                }
                closed = true;
                dialog.RequestClose -= requestClose;
                var modals = Application.Current?.MainPage?.Navigation;
                if (modals != null && modals.ModalStack.LastOrDefault() == page)
                {
                    _ = modals.PopModalAsync(false);
                }
                dialog.OnDialogClosed();
                callback?.Invoke(new DialogResult(result, null));
            };
            page.BackButtonPressed = () => requestClose(null);

            dialog.RequestClose += requestClose;
            dialog.OnDialogOpened(parameters ?? new DialogParameters());
            if (!closed)
            {
                _ = navigation.PushModalAsync(page, false);
            }
        }
    }

    // The modal page that holds a dialog's view.
    sealed class DialogPage : ContentPage
    {
        internal Action BackButtonPressed;

        protected override bool OnBackButtonPressed()
        {
            BackButtonPressed?.Invoke();
            return true;
        }
    }
}
