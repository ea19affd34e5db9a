/*
 * Builds the cell template for a list of labels in which the selected item and its neighbour stand
 * out. Each cell is a small, faded label that grows, brightens and turns bold through data
 * triggers bound to its item's selection flags.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace bLockManager.Views
{
    public partial class AccessRightsPage : ContentPage
    {
        private static DataTemplate CreateLabelItemTemplate()
        {
            // Passing the factory method rather than a built view makes the template create a
            // separate cell for each item.
            return new DataTemplate(CreateLabelItemCell);
        }

        private static object CreateLabelItemCell()
        {
            var label = new Label
            {
                FontSize = 14,
                Opacity = 0.6,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.End,
                HorizontalTextAlignment = TextAlignment.Center
            };
            // The text comes from the item's Label property.
            label.SetBinding(Label.TextProperty, new Binding { Path = "Label" });

            // When the item's IsSelected is true, the label becomes fully opaque, 18pt, bold and
            // highlight-coloured.
            var selectedTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding { Path = "IsSelected" },
                Value = "True"
            };
            selectedTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 1d });
            // A dynamic resource makes the colour follow later changes to the scheme.
            selectedTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("Scheme.Highlight.Base") });
            selectedTrigger.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 18d });
            selectedTrigger.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            label.Triggers.Add(selectedTrigger);

            // Neighbours of the selection get a middle size, 16pt, between the 14pt default and
            // 18pt selected.
            var nextToSelectedTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding { Path = "NextToSelected" },
                Value = "True"
            };
            nextToSelectedTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 1d });
            nextToSelectedTrigger.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 16d });
            label.Triggers.Add(nextToSelectedTrigger);

            // The fixed 25-unit width keeps each item in a narrow column.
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
