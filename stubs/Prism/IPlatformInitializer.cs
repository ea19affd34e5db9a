// Stand-in for Prism (Prism.Forms / Prism.DryIoc.Forms), written from the app's callers: the
// platform's registrations, handed to the App constructor and applied before App.RegisterTypes.
using Prism.Ioc;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }
}
