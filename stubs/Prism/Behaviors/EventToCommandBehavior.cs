// Stand-in for Prism (Prism.Forms / Prism.DryIoc.Forms), written from the app's callers: runs a
// command when an event of the element fires (ListView's ItemTapped in the app). The behavior takes
// and follows the element's BindingContext, so {Binding X} on Command reaches the view model. The
// command gets CommandParameter if set, else the value at EventArgsParameterPath in the event args
// (e.g. "Item" of ItemTappedEventArgs), else the event args.
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Prism.Behaviors
{
    /// <summary>
    /// Has no EventArgsConverter or EventArgsConverterParameter, unlike Prism's behavior, which can
    /// run the event args through a converter to make the command parameter.
    /// </summary>
    public class EventToCommandBehavior : Behavior<VisualElement>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior),
                propertyChanged: (bindable, oldValue, newValue) => ((EventToCommandBehavior)bindable).Subscribe());

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

        public static readonly BindableProperty EventArgsParameterPathProperty =
            BindableProperty.Create(nameof(EventArgsParameterPath), typeof(string), typeof(EventToCommandBehavior));

        VisualElement element;
        EventInfo eventInfo;
        Delegate handler;

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public string EventArgsParameterPath
        {
            get => (string)GetValue(EventArgsParameterPathProperty);
            set => SetValue(EventArgsParameterPathProperty, value);
        }

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            element = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnElementBindingContextChanged;
            Subscribe();
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            Unsubscribe();
            bindable.BindingContextChanged -= OnElementBindingContextChanged;
            element = null;
            BindingContext = null;
            base.OnDetachingFrom(bindable);
        }

        void OnElementBindingContextChanged(object sender, EventArgs e) => BindingContext = element.BindingContext;

        void Subscribe()
        {
            Unsubscribe();
            if (element == null || string.IsNullOrEmpty(EventName))
            {
                return;
            }

            eventInfo = element.GetType().GetRuntimeEvent(EventName)
                ?? throw new ArgumentException($"EventToCommandBehavior: {element.GetType().Name} has no event '{EventName}'");
            var method = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent));
            handler = method.CreateDelegate(eventInfo.EventHandlerType, this);
            eventInfo.AddEventHandler(element, handler);
        }

        void Unsubscribe()
        {
            if (eventInfo != null && element != null)
            {
                eventInfo.RemoveEventHandler(element, handler);
            }
            eventInfo = null;
            handler = null;
        }

        void OnEvent(object sender, EventArgs args)
        {
            var command = Command;
            if (command == null)
            {
                return;
            }

            var parameter = CommandParameter;
            if (parameter == null && !string.IsNullOrEmpty(EventArgsParameterPath))
            {
                parameter = args;
                foreach (var name in EventArgsParameterPath.Split('.'))
                {
                    parameter = parameter?.GetType().GetRuntimeProperty(name)?.GetValue(parameter);
                }
            }
            else if (parameter == null)
            {
                parameter = args;
            }

            if (command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
    }
}
