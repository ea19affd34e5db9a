/*
 * Builds the cell template for a list of event labels. Each cell stacks a dimmed caption above a
 * bold second label that appears only for the selected item. Data triggers restyle the caption
 * when its item is selected or next to the selected one. Both labels read the item's Label
 * property, so the selected item's text shows twice in different styles.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace bLockManager.Views
{
    public partial class EventsPage : ContentPage
    {
        /// <summary>
        /// Key shared by the trigger setter and the second label, so both resolve the same
        /// highlight color at runtime and follow theme changes.
        /// </summary>
        private const string HighlightColorKey = "Scheme.Highlight.Base";

        private DataTemplate CreateLabelItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var captionLabel = new Label
                {
                    FontSize = 14,
                    Opacity = 0.6,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.End,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                captionLabel.SetBinding(Label.TextProperty, "Label");

                // When IsSelected matches, this overrides the 0.6 opacity and 14 size set above
                // with full opacity, the highlight color and 18 bold; the setters revert when it
                // stops matching.
                var selectedTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True"
                };
                selectedTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 1d });
                selectedTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = new DynamicResource(HighlightColorKey) });
                selectedTrigger.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 18d });
                selectedTrigger.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
                captionLabel.Triggers.Add(selectedTrigger);

                // Neighbours get full opacity and size 16 but keep the normal color and weight,
                // giving a middle step between 14 and 18.
                var nextToSelectedTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("NextToSelected"),
                    Value = "True"
                };
                nextToSelectedTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 1d });
                nextToSelectedTrigger.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 16d });
                captionLabel.Triggers.Add(nextToSelectedTrigger);

                var selectedLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.End
                };
                selectedLabel.SetBinding(Label.TextProperty, "Label");
                // Visibility follows IsSelected, so only the selected cell shows this line.
                selectedLabel.SetBinding(VisualElement.IsVisibleProperty, "IsSelected");
                selectedLabel.SetDynamicResource(Label.TextColorProperty, HighlightColorKey);

                var stack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.End
                };
                stack.Children.Add(captionLabel);
                stack.Children.Add(selectedLabel);

                // The factory runs once for each cell created, so no two cells share labels or
                // triggers.
                return new ViewCell { View = stack };
            });
        }
    }
}
