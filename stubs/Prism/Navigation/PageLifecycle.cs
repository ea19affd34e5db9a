// Stand-in for Prism (Prism.Forms / Prism.DryIoc.Forms), written from the app's callers: walking
// the page tree (Application.MainPage, FlyoutPage.Detail, NavigationPage.CurrentPage, the modal
// stack) and calling INavigationAware, IInitialize and IDestructible on a page and on its own view
// model. A view model a page only inherits from its parent (a NavigationPage inside MenuPage gets
// MenuPage's) is not called for that page.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Prism.Navigation
{
    static class PageLifecycle
    {
        static readonly ConditionalWeakTable<Page, object> ownViewModels = new ConditionalWeakTable<Page, object>();

        // Navigation remembers what a page it created has as view model (possibly nothing).
        internal static void Remember(Page page) => ownViewModels.AddOrUpdate(page, page.BindingContext);

        internal static IReadOnlyList<Page> ModalStack() =>
            Application.Current?.MainPage?.Navigation.ModalStack ?? (IReadOnlyList<Page>)Array.Empty<Page>();

        // The top modal page, else the main page.
        internal static Page TopPage() => ModalStack().LastOrDefault() ?? Application.Current?.MainPage;

        // The page the user sees: the innermost page of TopPage.
        internal static Page CurrentPage()
        {
            var top = TopPage();
            return top == null ? null : Leaf(top);
        }

        internal static Page Leaf(Page page)
        {
            switch (page)
            {
                case FlyoutPage flyout when flyout.Detail != null:
                    return Leaf(flyout.Detail);
                case NavigationPage navigation when navigation.CurrentPage != null:
                    return Leaf(navigation.CurrentPage);
                default:
                    return page;
            }
        }

        internal static Page Root(Page page)
        {
            while (page.Parent is Page parent)
            {
                page = parent;
            }
            return page;
        }

        internal static void Initialize(Page page, INavigationParameters parameters) =>
            Call<IInitialize>(page, target => target.Initialize(parameters));

        internal static void NavigatedTo(IEnumerable<Page> pages, INavigationParameters parameters)
        {
            foreach (var page in pages.ToList())
            {
                Call<INavigationAware>(page, target => target.OnNavigatedTo(parameters));
            }
        }

        internal static void NavigatedFrom(Page page, INavigationParameters parameters)
        {
            if (page != null)
            {
                Call<INavigationAware>(page, target => target.OnNavigatedFrom(parameters));
            }
        }

        // Destroys a page and every page it holds, innermost first.
        internal static void DestroyTree(Page page)
        {
            switch (page)
            {
                case FlyoutPage flyout:
                    if (flyout.Detail != null)
                    {
                        DestroyTree(flyout.Detail);
                    }
                    if (flyout.Flyout != null)
                    {
                        DestroyTree(flyout.Flyout);
                    }
                    break;
                case NavigationPage navigation:
                    foreach (var child in navigation.Navigation.NavigationStack.Reverse().ToList())
                    {
                        DestroyTree(child);
                    }
                    break;
            }
            Call<IDestructible>(page, target => target.Destroy());
        }

        static void Call<T>(Page page, Action<T> action) where T : class
        {
            if (ViewModelOf(page) is T viewModel)
            {
                action(viewModel);
            }
            if (page is T view)
            {
                action(view);
            }
        }

        static object ViewModelOf(Page page)
        {
            if (ownViewModels.TryGetValue(page, out var own))
            {
                return own;
            }
            var context = page.BindingContext;
            return context != page.Parent?.BindingContext ? context : null;
        }
    }
}
