// Stand-in for Prism (Prism.Forms / Prism.DryIoc.Forms), written from the app's callers: the
// container as the app reads it (App calls Container.Resolve<IApplicationSettings>() and the like).
using System;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);

        T Resolve<T>();
    }
}
