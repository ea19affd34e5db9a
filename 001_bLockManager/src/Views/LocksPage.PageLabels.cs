/*
 * Builds the data template for the locks page's label list, where each cell shows one item's label
 * text. The text is faded and small by default. Two data triggers enlarge the selected item and
 * its neighbours: the selected item is bold and highlighted, and its neighbours get a milder
 * emphasis.
 */
using bLockManager.Data;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace bLockManager.Views {
	public partial class LocksPage : ContentPage {
        /// <summary>
        /// The lambda runs once for each cell the list creates, so every cell gets its own layout,
        /// label and triggers.
        /// </summary>
        private static DataTemplate CreateLabelCellTemplate() {
            return new DataTemplate( () => {
                var stackLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    WidthRequest = 25
                };

                var label = new Label
                {
                    FontSize = 14,
                    Opacity = 0.6,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.End,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                // The binding resolves against the item set as the cell's binding context.
                label.SetBinding( Label.TextProperty, new Binding( "Label" ) );

                // While active, the setters apply. When the bound value stops matching, the label
                // returns to its base 0.6 opacity and size 14.
                var selectedTrigger = new DataTrigger( typeof( Label ) )
                {
                    Binding = new Binding( "IsSelected" ),
                    Value = "True"
                };
                selectedTrigger.Setters.Add( new Setter { Property = VisualElement.OpacityProperty, Value = 1d } );
                // Because this is a dynamic resource, the highlight colour follows later changes
                // to that resource key.
                selectedTrigger.Setters.Add( new Setter { Property = Label.TextColorProperty, Value = new DynamicResource( "Scheme.Highlight.Base" ) } );
                selectedTrigger.Setters.Add( new Setter { Property = Label.FontSizeProperty, Value = 18d } );
                selectedTrigger.Setters.Add( new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold } );
                label.Triggers.Add( selectedTrigger );

                // Neighbours get an emphasis between the defaults and the selected style: size 16
                // and full opacity, but no colour or bold change.
                var nextToSelectedTrigger = new DataTrigger( typeof( Label ) )
                {
                    Binding = new Binding( "NextToSelected" ),
                    Value = "True"
                };
                nextToSelectedTrigger.Setters.Add( new Setter { Property = VisualElement.OpacityProperty, Value = 1d } );
                nextToSelectedTrigger.Setters.Add( new Setter { Property = Label.FontSizeProperty, Value = 16d } );
                label.Triggers.Add( nextToSelectedTrigger );

                stackLayout.Children.Add( label );

                return new ViewCell { View = stackLayout };
            } );
        }
    }
}
