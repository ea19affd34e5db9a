/*
 * Builds, in code, the cell shown for each page label: a small centered label bound to the item's
 * Label text, faded and small by default, and enlarged by data triggers when the item is selected
 * or sits next to the selected one.
 */
namespace bLockManager.Views
{
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;

    public partial class AccessRightsPage : Xamarin.Forms.ContentPage
    {
        private sealed partial class PageLabelTemplate
        {
            /// <summary>
            /// Returns a new ViewCell on each call, so every item gets its own label and triggers.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // These base values (14pt, 60% opacity) apply when neither trigger below matches.
                var label = new Label
                {
                    FontSize = 14d,
                    Opacity = 0.6,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.End,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                label.SetBinding(Label.TextProperty, "Label");

                // Selected items go to full opacity, 18pt and bold, taking their color from the
                // Scheme.Highlight.Base resource, which DynamicResource follows if that resource
                // is replaced.
                var selectedTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True"
                };
                selectedTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 1d });
                selectedTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("Scheme.Highlight.Base") });
                selectedTrigger.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 18d });
                selectedTrigger.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
                label.Triggers.Add(selectedTrigger);

                // Neighbors of the selected item get a middle step: full opacity and 16pt, keeping
                // the default color and weight.
                var nextToSelectedTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("NextToSelected"),
                    Value = "True"
                };
                nextToSelectedTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 1d });
                nextToSelectedTrigger.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 16d });
                label.Triggers.Add(nextToSelectedTrigger);

                // The fixed 25-unit width gives every label the same narrow slot.
                var stackLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    WidthRequest = 25d
                };
                stackLayout.Children.Add(label);

                return new ViewCell { View = stackLayout };
            }
        }
    }
}
