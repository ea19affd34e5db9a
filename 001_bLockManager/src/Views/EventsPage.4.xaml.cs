using bLockManager.Data;
using bLockManager.Resources;
using bLockManager.ViewModels;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace bLockManager.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventsPage : ContentPage
    {
        public EventsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the cell for each caption. Every item gets its own label, because the factory
        /// runs once per cell.
        /// </summary>
        private static DataTemplate CreateLabelItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // These are the unselected look. When a trigger's value turns false, its setters
                // are undone and the label returns to these values.
                var label = new Label
                {
                    FontSize = 14d,
                    Opacity = 0.6,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.End,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                // Binding paths are plain strings. A misspelt name fails silently and leaves the
                // default look.
                label.SetBinding(Label.TextProperty, "Label");

                var selectedTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsSelected"),
                    Value = true
                };
                selectedTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 1d });
                // DynamicResource keeps the highlight colour following theme resource changes
                // after the cell is created.
                selectedTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("Scheme.Highlight.Base") });
                selectedTrigger.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 18d });
                selectedTrigger.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
                label.Triggers.Add(selectedTrigger);

                // Neighbours only brighten and grow to 16, between the plain size of 14 and the
                // selected size of 18.
                var nextToSelectedTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("NextToSelected"),
                    Value = true
                };
                nextToSelectedTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 1d });
                nextToSelectedTrigger.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 16d });
                label.Triggers.Add(nextToSelectedTrigger);

                // Each caption gets a fixed width of 25, so this width does not depend on its
                // text.
                var layout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    WidthRequest = 25d
                };
                layout.Children.Add(label);

                return new ViewCell { View = layout };
            });
        }
    }
}
