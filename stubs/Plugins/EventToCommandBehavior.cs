// Stand-in for the Xamarin Community Toolkit's EventToCommandBehavior (not served): when the named
// event of the element fires, Command is executed with CommandParameter; the Prism stand-in's
// behavior does exactly that (and takes the element's BindingContext), so this one is it.

[assembly: Xamarin.Forms.XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Behaviors")]

namespace Xamarin.CommunityToolkit.Behaviors
{
    public class EventToCommandBehavior : Prism.Behaviors.EventToCommandBehavior
    {
    }
}
