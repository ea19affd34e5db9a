// Stand-in for Prism (Prism.Forms / Prism.DryIoc.Forms), written from the app's callers: the app
// only has `using Prism.Events;` and uses nothing from it, so this type just makes the namespace exist.
namespace Prism.Events
{
    public static class NamespacePlaceholder
    {
    }
}
