// Stand-in for Prism (Prism.Forms / Prism.DryIoc.Forms), written from the app's callers: the
// attached property AutowireViewModel. Set to true (in XAML or in code) it gives the view its view
// model at once, so code after InitializeComponent can read BindingContext. The view model is the
// one registered for the view, else by name: X.Views.Foo -> X.ViewModels.FooViewModel and
// X.Dialogs.Foo -> X.Dialogs.FooViewModel (looked up in the view's assembly). The container builds
// it, with an INavigationService bound to the page when the view is a page.
using System;
using Prism.Ioc;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty =
            BindableProperty.CreateAttached("AutowireViewModel", typeof(bool?), typeof(ViewModelLocator), null,
                propertyChanged: OnAutowireViewModelChanged);

        public static bool? GetAutowireViewModel(BindableObject bindable) => (bool?)bindable.GetValue(AutowireViewModelProperty);

        public static void SetAutowireViewModel(BindableObject bindable, bool? value) => bindable.SetValue(AutowireViewModelProperty, value);

        // Navigation and dialogs wire a view that has no view model yet, unless AutowireViewModel is false.
        internal static void AutowireIfNeeded(BindableObject view)
        {
            if (view.BindingContext == null && GetAutowireViewModel(view) != false)
            {
                Autowire(view);
            }
        }

        static void OnAutowireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if ((bool?)newValue == true)
            {
                Autowire(bindable);
            }
        }

        static void Autowire(BindableObject view)
        {
            var container = PrismContainer.Current;
            if (container == null)
            {
                return;
            }

            var viewType = view.GetType();
            var viewModelType = container.RegisteredViewModel(viewType) ?? ViewModelByName(viewType);
            if (viewModelType != null)
            {
                view.BindingContext = container.Resolve(viewModelType, view as Page);
            }
        }

        static Type ViewModelByName(Type viewType)
        {
            var space = viewType.Namespace ?? "";
            if (space == "Views" || space.EndsWith(".Views"))
            {
                space = space.Substring(0, space.Length - "Views".Length) + "ViewModels";
            }
            var name = (space.Length > 0 ? space + "." : "") + viewType.Name + "ViewModel";
            return viewType.Assembly.GetType(name);
        }
    }
}
