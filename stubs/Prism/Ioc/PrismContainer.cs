// Stand-in for Prism (Prism.Forms / Prism.DryIoc.Forms), written from the app's callers: the
// container behind PrismApplication. It builds a type through its public constructor with the most
// parameters, resolving each parameter in turn; a singleton is built once, and a concrete class
// that nobody registered is built on demand. Every INavigationService it hands out is a new one,
// bound to the page whose view model is being built (or to the application, outside a page).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Prism.DryIoc;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Ioc
{
    sealed class PrismContainer : IContainerRegistry, IContainerProvider
    {
        sealed class Registration
        {
            public Type Type;
            public bool Singleton;
            public object Instance;
        }

        readonly Dictionary<Type, Registration> services = new Dictionary<Type, Registration>();
        readonly Dictionary<string, Type> pages = new Dictionary<string, Type>();
        readonly Dictionary<string, Type> dialogs = new Dictionary<string, Type>();
        readonly Dictionary<Type, Type> viewModels = new Dictionary<Type, Type>();
        readonly object sync = new object();

        // The container of the running application.
        internal static PrismContainer Current => (Application.Current as PrismApplication)?.ContainerImpl;

        public IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom => Add(typeof(TFrom), typeof(TTo), false);

        public IContainerRegistry Register<T>() => Add(typeof(T), typeof(T), false);

        public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom => Add(typeof(TFrom), typeof(TTo), true);

        public IContainerRegistry RegisterSingleton<T>() => Add(typeof(T), typeof(T), true);

        public IContainerRegistry RegisterInstance<T>(T instance)
        {
            lock (sync)
            {
                services[typeof(T)] = new Registration { Type = typeof(T), Singleton = true, Instance = instance };
            }
            return this;
        }

        public void RegisterForNavigation<TView>(string name = null) where TView : Page => AddView(pages, typeof(TView), null, name);

        public void RegisterForNavigation<TView, TViewModel>(string name = null) where TView : Page =>
            AddView(pages, typeof(TView), typeof(TViewModel), name);

        public void RegisterDialog<TView>(string name = null) where TView : View => AddView(dialogs, typeof(TView), null, name);

        public void RegisterDialog<TView, TViewModel>(string name = null) where TView : View =>
            AddView(dialogs, typeof(TView), typeof(TViewModel), name);

        public T Resolve<T>() => (T)Resolve(typeof(T), null);

        public object Resolve(Type type) => Resolve(type, null);

        // page: the page whose INavigationService the built object gets (null: the application's).
        internal object Resolve(Type type, Page page)
        {
            if (type == typeof(INavigationService))
            {
                return new PageNavigationService(this, page);
            }

            Registration registration;
            lock (sync)
            {
                services.TryGetValue(type, out registration);
            }
            if (registration == null)
            {
                if (!IsBuildable(type))
                {
                    throw new InvalidOperationException($"Prism stand-in: nothing is registered for {type.FullName}");
                }
                return Build(type, page);
            }
            if (!registration.Singleton)
            {
                return Build(registration.Type, page);
            }
            lock (sync)
            {
                return registration.Instance ??= Build(registration.Type, null);
            }
        }

        internal Page CreatePage(string name) => (Page)Resolve(Find(pages, name, "page"), null);

        internal View CreateDialogView(string name) => (View)Resolve(Find(dialogs, name, "dialog"), null);

        internal bool IsRegisteredAs(Page page, string name) => pages.TryGetValue(name, out var type) && type == page.GetType();

        internal Type RegisteredViewModel(Type viewType) => viewModels.TryGetValue(viewType, out var type) ? type : null;

        IContainerRegistry Add(Type from, Type to, bool singleton)
        {
            lock (sync)
            {
                services[from] = new Registration { Type = to, Singleton = singleton };
            }
            return this;
        }

        void AddView(Dictionary<string, Type> views, Type viewType, Type viewModelType, string name)
        {
            views[name ?? viewType.Name] = viewType;
            if (viewModelType != null)
            {
                viewModels[viewType] = viewModelType;
            }
        }

        static Type Find(Dictionary<string, Type> views, string name, string kind) =>
            views.TryGetValue(name, out var type)
                ? type
                : throw new KeyNotFoundException($"Prism stand-in: no {kind} is registered as '{name}'");

        static bool IsBuildable(Type type) => !type.IsAbstract && !type.IsPrimitive && type != typeof(string);

        bool IsRegistered(Type type)
        {
            lock (sync)
            {
                return type == typeof(INavigationService) || services.ContainsKey(type);
            }
        }

        // An optional parameter keeps its default unless its type is registered.
        object Build(Type type, Page page)
        {
            // Always takes the constructor with the most parameters, even when some of them cannot
            // be resolved. Prism's DryIoc container instead picks the longest constructor whose
            // arguments it can resolve.
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                ?? throw new InvalidOperationException($"Prism stand-in: {type.FullName} has no public constructor");
            var arguments = constructor.GetParameters()
                .Select(p => p.HasDefaultValue && !IsRegistered(p.ParameterType) ? p.DefaultValue : Resolve(p.ParameterType, page))
                .ToArray();
            try
            {
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
