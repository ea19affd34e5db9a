// Stand-in for Prism (Prism.Forms / Prism.DryIoc.Forms), written from the app's callers: alerts.
// Each is handed to Page.DisplayAlert of the page on top (the top modal page, else the main page),
// so it reaches the host as Xamarin.Forms' own alert message and the host answers it.
using System.Threading.Tasks;
using Prism.Navigation;

namespace Prism.Services
{
    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton);

        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);
    }

    public class PageDialogService : IPageDialogService
    {
        public Task DisplayAlertAsync(string title, string message, string cancelButton) =>
            PageLifecycle.TopPage()?.DisplayAlert(title, message, cancelButton) ?? Task.CompletedTask;

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton) =>
            PageLifecycle.TopPage()?.DisplayAlert(title, message, acceptButton, cancelButton) ?? Task.FromResult(false);
    }
}
