// Stand-in for Prism (Prism.Forms / Prism.DryIoc.Forms), written from the app's callers: what
// navigation calls on a page and on its view model. Initialize comes when the page is created,
// before it is shown; OnNavigatedTo once it is shown; OnNavigatedFrom on the page that is left;
// Destroy on a page that is popped or replaced.
namespace Prism.Navigation
{
    public interface INavigationAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);

        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface IInitialize
    {
        void Initialize(INavigationParameters parameters);
    }

    public interface IDestructible
    {
        void Destroy();
    }
}
