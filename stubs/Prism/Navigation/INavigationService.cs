// Stand-in for Prism (Prism.Forms / Prism.DryIoc.Forms), written from the app's callers: URI
// navigation. Each page gets its own service, bound to it; PrismApplication.NavigationService is
// bound to the application and works from the page on top. The app never reads the result.
using System;
using System.Threading.Tasks;

namespace Prism.Navigation
{
    public interface INavigationService
    {
        Task<INavigationResult> NavigateAsync(string name);

        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters);

        Task<INavigationResult> GoBackAsync();

        Task<INavigationResult> GoBackAsync(INavigationParameters parameters);
    }

    public interface INavigationResult
    {
        bool Success { get; }

        Exception Exception { get; }
    }

    sealed class NavigationResult : INavigationResult
    {
        internal NavigationResult(Exception exception)
        {
            Exception = exception;
        }

        public bool Success => Exception == null;

        public Exception Exception { get; }
    }
}
