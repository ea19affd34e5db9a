/*
 * Builds the list cell for one history label: a text label bound to the item's Label value, dimmed
 * by default and restyled by two data triggers when the item is selected or next to the selected
 * one.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using bLockManager.Data;
using bLockManager.Services;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms.Xaml;
namespace bLockManager.Views
{
    public partial class HistoryPage : ContentPage
    {
        private static ViewCell CreateLabelItemCell()
        {
            // Default look is 14pt at 0.6 opacity; the triggers below only override these values
            // while their condition holds.
            var label = new Label
            {
                FontSize = 14,
                Opacity = 0.6,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalTextAlignment = TextAlignment.Center
            };
            // The path is a string, so renaming the item's Label property is not caught at compile
            // time.
            label.SetBinding(Label.TextProperty, "Label");

            var selectedTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsSelected"),
                Value = "True"
            };
            selectedTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 1d });
            // DynamicResource makes the highlight colour follow later changes to that resource.
            selectedTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("Scheme.Highlight.Base") });
            selectedTrigger.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 18d });
            selectedTrigger.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            label.Triggers.Add(selectedTrigger);

            // Neighbours only brighten and grow to 16, between the default 14 and the selected 18,
            // keeping default colour and weight.
            var nextToSelectedTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("NextToSelected"),
                Value = "True"
            };
            nextToSelectedTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 1d });
            nextToSelectedTrigger.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 16d });
            label.Triggers.Add(nextToSelectedTrigger);

            // With end alignment, a larger font grows upward instead of shifting the text's bottom
            // edge.
            var layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.End,
                WidthRequest = 25
            };
            layout.Children.Add(label);

            return new ViewCell { View = layout };
        }
    }
}
