/*
 * Connects the page's three XAML-declared lists to their item templates and builds the label cell
 * used by pageList. listTab takes LoadDataTemplate as its per-cell factory, and the label cell
 * restyles itself through triggers on its item's IsSelected and NextToSelected.
 */
using bLockManager.Data;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace bLockManager.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RolesPage : ContentPage
    {
        public RolesPage()
        {
            // InitializeComponent must run first because it loads the XAML and fills the list,
            // listTab and pageList fields, which are null before it.
            InitializeComponent();
            list.ItemTemplate = CreateRoleItemTemplate();
            // The method group becomes the template's factory and is invoked each time a cell is
            // created.
            listTab.ItemTemplate = new DataTemplate(LoadDataTemplate);
            pageList.ItemTemplate = CreateLabelItemTemplate();
        }

        private static DataTemplate CreateLabelItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // Labels start dimmed at opacity 0.6 and size 14. The triggers below raise these
                // values: a selected item goes to opacity 1, size 18 and bold, and an item next to
                // the selection goes to opacity 1 and size 16.
                var label = new Label
                {
                    FontSize = 14,
                    Opacity = 0.6,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.End,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                label.SetBinding(Label.TextProperty, new Binding("Label"));

                var selectedTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True"
                };
                selectedTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 1d });
                // DynamicResource ties the colour to the resource key, so replacing
                // Scheme.Highlight.Base at runtime also recolours labels that are already
                // selected.
                selectedTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("Scheme.Highlight.Base") });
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

                var layout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    WidthRequest = 25
                };
                layout.Children.Add(label);

                return new ViewCell { View = layout };
            });
        }
    }
}
