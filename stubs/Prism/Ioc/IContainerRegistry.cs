// Stand-in for Prism (Prism.Forms / Prism.DryIoc.Forms), written from the app's callers: the
// registrations App.RegisterTypes makes. A navigation page or dialog is known by its name, which
// defaults to the view's type name.
using Xamarin.Forms;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom;

        IContainerRegistry Register<T>();

        IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom;

        IContainerRegistry RegisterSingleton<T>();

        IContainerRegistry RegisterInstance<T>(T instance);

        void RegisterForNavigation<TView>(string name = null) where TView : Page;

        void RegisterForNavigation<TView, TViewModel>(string name = null) where TView : Page;

        void RegisterDialog<TView>(string name = null) where TView : View;

        void RegisterDialog<TView, TViewModel>(string name = null) where TView : View;
    }
}
