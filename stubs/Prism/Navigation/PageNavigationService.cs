// Stand-in for Prism (Prism.Forms / Prism.DryIoc.Forms), written from the app's callers: the
// navigation service, bound to one page (null: the application's service, which works from the
// page on top). Pages are real Xamarin.Forms pages, so the tree is read from
// Application.Current.MainPage:
//   "/A/B/C"  builds a new tree and makes it the main page; the old tree and any modal pages are
//             popped and destroyed.
//   "A"       pushes A onto the NavigationPage that holds the page (Navigation.PushAsync); a page
//             outside a NavigationPage shows A modally.
//   A NavigationPage in a URI takes the pages after it as its stack; a FlyoutPage (MenuPage) takes
//   them as its Detail and closes its flyout. A relative URI whose first name is a page on the way
//   from this page to the root keeps that page: "MenuPage/NavigationPage/X" from MenuPage's view
//   model gives the existing MenuPage the new Detail NavigationPage/X.
// Each new page gets its view model (autowired) and IInitialize.Initialize when created, then
// INavigationAware.OnNavigatedTo once it is in place; the page that is left gets OnNavigatedFrom.
// GoBackAsync pops the page from its NavigationPage, or pops its modal page: OnNavigatedFrom and
// Destroy on what is popped, OnNavigatedTo on the page returned to. A failure comes back as the
// result (Success false, with the Exception), and is written to standard error.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Ioc;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.Navigation
{
    sealed class PageNavigationService : INavigationService
    {
        readonly PrismContainer container;
        readonly Page page;

        internal PageNavigationService(PrismContainer container, Page page)
        {
            this.container = container;
            this.page = page;
        }

        public Task<INavigationResult> NavigateAsync(string name) => NavigateAsync(name, null);

        public async Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters)
        {
            parameters ??= new NavigationParameters();
            try
            {
                var segments = (name ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (segments.Length == 0)
                {
                    throw new ArgumentException($"'{name}' names no page");
                }

                var anchor = page ?? PageLifecycle.CurrentPage();
                if (name.StartsWith("/") || anchor == null)
                {
                    await ReplaceMainPageAsync(segments, parameters);
                }
                else
                {
                    await NavigateFromAsync(anchor, segments, parameters);
                }
                return new NavigationResult(null);
            }
            catch (Exception e)
            {
                return Failed($"navigation to '{name}'", e);
            }
        }

        public Task<INavigationResult> GoBackAsync() => GoBackAsync(null);

        public async Task<INavigationResult> GoBackAsync(INavigationParameters parameters)
        {
            parameters ??= new NavigationParameters();
            try
            {
                // The application's service first closes a dialog on top, as the phone's back button does.
                if (page == null && PageLifecycle.TopPage() is Services.Dialogs.DialogPage dialog)
                {
                    dialog.SendBackButtonPressed();
                    return new NavigationResult(null);
                }

                var current = page ?? PageLifecycle.CurrentPage();
                if (current?.Parent is NavigationPage navigation && navigation.StackDepth > 1)
                {
                    var popped = navigation.CurrentPage;
                    PageLifecycle.NavigatedFrom(popped, parameters);
                    await navigation.PopAsync(false);
                    PageLifecycle.NavigatedTo(new[] { PageLifecycle.Leaf(navigation.CurrentPage) }, parameters);
                    PageLifecycle.DestroyTree(popped);
                    return new NavigationResult(null);
                }

                var root = current == null ? null : PageLifecycle.Root(current);
                if (root != null && PageLifecycle.ModalStack().LastOrDefault() == root)
                {
                    PageLifecycle.NavigatedFrom(PageLifecycle.Leaf(root), parameters);
                    await Application.Current.MainPage.Navigation.PopModalAsync(false);
                    PageLifecycle.NavigatedTo(new[] { PageLifecycle.CurrentPage() }, parameters);
                    PageLifecycle.DestroyTree(root);
                    return new NavigationResult(null);
                }

                return new NavigationResult(new InvalidOperationException("There is no page to go back to"));
            }
            catch (Exception e)
            {
                return Failed("going back", e);
            }
        }

        static INavigationResult Failed(string what, Exception e)
        {
            Console.Error.WriteLine($"Prism stand-in: {what} failed: {e}");
            return new NavigationResult(e);
        }

        async Task NavigateFromAsync(Page anchor, string[] segments, INavigationParameters parameters)
        {
            if (segments.Length > 1)
            {
                for (var kept = anchor; kept != null; kept = kept.Parent as Page)
                {
                    if (container.IsRegisteredAs(kept, segments[0]))
                    {
                        anchor = kept;
                        segments = segments.Skip(1).ToArray();
                        break;
                    }
                }
            }

            switch (anchor)
            {
                case FlyoutPage flyout:
                    await ReplaceDetailAsync(flyout, segments, parameters);
                    break;
                case NavigationPage navigation:
                    await PushAsync(navigation, segments, parameters);
                    break;
                case Page _ when anchor.Parent is NavigationPage navigation:
                    await PushAsync(navigation, segments, parameters);
                    break;
                default:
                    await PushModalAsync(segments, parameters);
                    break;
            }
        }

        async Task ReplaceMainPageAsync(string[] segments, INavigationParameters parameters)
        {
            var created = new List<Page>();
            var root = await BuildAsync(segments, parameters, created);
            var application = Application.Current;
            var oldMainPage = application.MainPage;
            var oldModals = PageLifecycle.ModalStack().ToList();

            PageLifecycle.NavigatedFrom(PageLifecycle.CurrentPage(), parameters);
            foreach (var _ in oldModals)
            {
                await oldMainPage.Navigation.PopModalAsync(false);
            }
            application.MainPage = root;
            PageLifecycle.NavigatedTo(created, parameters);

            foreach (var modal in Enumerable.Reverse(oldModals))
            {
                PageLifecycle.DestroyTree(modal);
            }
            if (oldMainPage != null)
            {
                PageLifecycle.DestroyTree(oldMainPage);
            }
        }

        async Task ReplaceDetailAsync(FlyoutPage flyout, string[] segments, INavigationParameters parameters)
        {
            var created = new List<Page>();
            var detail = await BuildAsync(segments, parameters, created);
            var oldDetail = flyout.Detail;

            if (oldDetail != null)
            {
                PageLifecycle.NavigatedFrom(PageLifecycle.Leaf(oldDetail), parameters);
            }
            flyout.Detail = detail;
            flyout.IsPresented = false;
            PageLifecycle.NavigatedTo(created, parameters);

            if (oldDetail != null)
            {
                PageLifecycle.DestroyTree(oldDetail);
            }
        }

        async Task PushAsync(NavigationPage navigation, string[] segments, INavigationParameters parameters)
        {
            var created = new List<Page>();
            foreach (var segment in segments)
            {
                CreatePage(segment, parameters, created);
            }

            PageLifecycle.NavigatedFrom(navigation.CurrentPage, parameters);
            foreach (var pushed in created)
            {
                await navigation.PushAsync(pushed, false);
            }
            PageLifecycle.NavigatedTo(created, parameters);
        }

        async Task PushModalAsync(string[] segments, INavigationParameters parameters)
        {
            var created = new List<Page>();
            var root = await BuildAsync(segments, parameters, created);

            PageLifecycle.NavigatedFrom(PageLifecycle.CurrentPage(), parameters);
            await Application.Current.MainPage.Navigation.PushModalAsync(root, false);
            PageLifecycle.NavigatedTo(created, parameters);
        }

        // Creates the first page of segments; a NavigationPage or FlyoutPage takes the rest.
        async Task<Page> BuildAsync(string[] segments, INavigationParameters parameters, List<Page> created)
        {
            var first = CreatePage(segments[0], parameters, created);
            var rest = segments.Skip(1).ToArray();
            if (rest.Length == 0)
            {
                return first;
            }

            switch (first)
            {
                case NavigationPage navigation:
                    foreach (var segment in rest)
                    {
                        await navigation.PushAsync(CreatePage(segment, parameters, created), false);
                    }
                    break;
                case FlyoutPage flyout:
                    flyout.Detail = await BuildAsync(rest, parameters, created);
                    flyout.IsPresented = false;
                    break;
                default:
                    throw new NotSupportedException($"'{rest[0]}' cannot follow '{segments[0]}': only a NavigationPage or a FlyoutPage holds pages");
            }
            return first;
        }

        Page CreatePage(string name, INavigationParameters parameters, List<Page> created)
        {
            var newPage = container.CreatePage(name);
            ViewModelLocator.AutowireIfNeeded(newPage);
            PageLifecycle.Remember(newPage);
            PageLifecycle.Initialize(newPage, parameters);
            created.Add(newPage);
            return newPage;
        }
    }
}
