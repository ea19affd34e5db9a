/*
 * Builds a view cell holding a centred, dimmed label bound to the item's Label text, with data
 * triggers that restyle it when the item's IsSelected or NextToSelected value is true. The label
 * sits in a narrow stack so each cell requests the same width.
 */
using bLockManager.Data;
using bLockManager.ViewModels;
using Prism.Common;
using Prism.Events;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace bLockManager.Views
{
    public partial class LocksPage : ContentPage
    {
        private static ViewCell LoadLabelTemplate()
        {
            // Default look is small and 60% opaque; the triggers below raise opacity to full for
            // emphasised items.
            var label = new Label
            {
                FontSize = 14,
                Opacity = 0.6,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalTextAlignment = TextAlignment.Center
            };
            label.SetBinding(Label.TextProperty, "Label");

            var selectedTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsSelected"),
                Value = "True"
            };
            selectedTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 1d });
            // The colour comes from the resource with this key and follows changes to that
            // resource at runtime.
            selectedTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("Scheme.Highlight.Base") });
            // The selected item grows to 18, its neighbours use 16 and all others keep the default
            // 14.
            selectedTrigger.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 18d });
            selectedTrigger.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            label.Triggers.Add(selectedTrigger);

            var nextToSelectedTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("NextToSelected"),
                Value = "True"
            };
            nextToSelectedTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 1d });
            nextToSelectedTrigger.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 16d });
            label.Triggers.Add(nextToSelectedTrigger);

            // A 25-unit width request keeps each label cell the same size whatever the text
            // length.
            var stack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.End,
                WidthRequest = 25d
            };
            stack.Children.Add(label);

            return new ViewCell { View = stack };
        }
    }
}
