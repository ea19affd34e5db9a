// Stand-in for Prism.Plugin.Popups (with Prism.Forms / Prism.DryIoc.Forms), written from the app's
// callers: the app only has `using Prism.Plugin.Popups;` and uses nothing from it, so this type just
// makes the namespace exist.
namespace Prism.Plugin.Popups
{
    public static class NamespacePlaceholder
    {
    }
}
