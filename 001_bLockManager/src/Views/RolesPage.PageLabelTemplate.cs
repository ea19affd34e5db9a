namespace bLockManager.Views {
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;

    public partial class RolesPage : global::Xamarin.Forms.ContentPage {
        private sealed partial class PageLabelTemplate {
            /// <summary>
            /// Returns object so it fits the callback type of IDataTemplate.LoadTemplate; each call
            /// builds fresh views for one cell.
            /// </summary>
            internal object LoadDataTemplate() {
                var label = new Label
                {
                    FontSize = 14d,
                    Opacity = 0.6d,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.End,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                label.SetBinding(Label.TextProperty, new Binding("Label"));

                // The binding is compared against the string "True", so the 18pt bold highlight
                // styling applies only while the bound IsSelected is true.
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

                // Added second, so when both flags are true its opacity and 16pt size win over the
                // selected values.
                var nextToSelectedTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("NextToSelected"),
                    Value = "True"
                };
                nextToSelectedTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 1d });
                nextToSelectedTrigger.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 16d });
                label.Triggers.Add(nextToSelectedTrigger);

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
}
