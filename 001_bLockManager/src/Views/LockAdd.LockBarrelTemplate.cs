/*
 * Builds the list cell that edits one lock barrel on the add-lock page. The cell is a four-row
 * grid with labels, an index picker, description and opening-time entries, an override checkbox
 * and a delete icon. Each editor binds to the cell's binding context, so every cell shows one
 * barrel item. The delete tap reaches the page's command by looking up a named element in the name
 * scopes of the objects in parentValues. That array must therefore be set before LoadDataTemplate
 * is called.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Plugin.CrossPlatformTintedImage.Abstractions;

namespace bLockManager.Views
{
    public partial class LockAdd : ContentPage
    {
        private sealed partial class LockBarrelTemplate
        {
            /// <summary>
            /// FindReference searches these objects in array order, and the first match wins. The
            /// array must be non-null before a cell is built, because the foreach over it would
            /// throw otherwise.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Each call returns a new ViewCell with its own controls, so no control is shared
            /// between rows of the list.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();
                // Giving every cell its own scope keeps the "IndexPicker" name registered below
                // from clashing between cells.
                var nameScope = new NameScope();
                NameScope.SetNameScope(cell, nameScope);

                // Row heights are fixed at 35, 35, 30 and 35. Columns split the width 3:5:1, so 90
                // units left after the margins become columns of 30, 50 and 10.
                var grid = new Grid
                {
                    Margin = new Thickness(30, 0, 20, 0),
                    RowSpacing = 0,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(35) },
                        new RowDefinition { Height = new GridLength(35) },
                        new RowDefinition { Height = new GridLength(30) },
                        new RowDefinition { Height = new GridLength(35) }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    }
                };

                var indexLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    Text = "Index",
                    VerticalOptions = LayoutOptions.Center
                };
                grid.Children.Add(indexLabel, 0, 0);

                var indexPicker = new Picker
                {
                    StyleId = "IndexPicker",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Picker)),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Items =
                    {
                        "1",
                        "2",
                        "3",
                        "4",
                        "5",
                        "6",
                        "7",
                        "8"
                    }
                };
                ((INameScope)nameScope).RegisterName("IndexPicker", indexPicker);
                // SelectedIndex is zero-based, so an Index value of 0 shows item "1" and an Index
                // of 7 shows "8".
                indexPicker.SetBinding(Picker.SelectedIndexProperty, "Index");
                grid.Children.Add(indexPicker, 1, 0);

                var descriptionLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    Text = "Description",
                    VerticalOptions = LayoutOptions.Center
                };
                grid.Children.Add(descriptionLabel, 0, 1);

                var descriptionEntry = new Entry
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry)),
                    VerticalTextAlignment = TextAlignment.Center
                };
                descriptionEntry.SetBinding(Entry.TextProperty, "Description");
                grid.Children.Add(descriptionEntry, 1, 1);

                var openingTimeLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    Text = "Opening time",
                    VerticalOptions = LayoutOptions.Center
                };
                grid.Children.Add(openingTimeLabel, 0, 2);

                var openingTimeEntry = new Entry
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry)),
                    VerticalTextAlignment = TextAlignment.Center
                };
                openingTimeEntry.SetBinding(Entry.TextProperty, "CustomOpeningTime");
                // The time entry is enabled only while OverrideOpeningTime is true. The checkbox
                // below binds to the same property, so ticking it unlocks the custom time.
                openingTimeEntry.SetBinding(VisualElement.IsEnabledProperty, "OverrideOpeningTime");
                grid.Children.Add(openingTimeEntry, 1, 3);

                var overrideCheckBox = new CheckBox
                {
                    Color = Color.Black
                };
                // This shares OverrideOpeningTime with the opening-time entry's IsEnabled binding
                // above.
                overrideCheckBox.SetBinding(CheckBox.IsCheckedProperty, "OverrideOpeningTime");

                var overrideLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        overrideCheckBox,
                        new Label
                        {
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                            VerticalOptions = LayoutOptions.Center,
                            Text = "Override time"
                        }
                    }
                };
                grid.Children.Add(overrideLayout, 1, 2);

                var deleteTap = new TapGestureRecognizer();
                // The command is taken from the page's binding context, not the barrel item's. The
                // binding source is the element registered as "LockAddPage", which FindReference
                // finds in the parents' name scopes.
                deleteTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.DeleteLockBarrelCommand", source: FindReference("LockAddPage")));
                // The "." path passes the cell's own binding context as the parameter, so the page
                // command receives the barrel to delete.
                deleteTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

                var trashImage = new TintedImage
                {
                    HeightRequest = 20d,
                    Source = ImageSource.FromFile("trash.png")
                };
                // A dynamic resource is used so the tint follows the resource if its value changes
                // while the page is shown.
                trashImage.SetDynamicResource(TintedImage.TintColorProperty, "Scheme.Highlight.Base");

                var deleteView = new ContentView
                {
                    VerticalOptions = LayoutOptions.Center,
                    Content = trashImage
                };
                deleteView.GestureRecognizers.Add(deleteTap);
                // Left 2, right 3, top 0 and bottom 4 place the icon in the last column across all
                // four rows. It is therefore centred against the whole cell.
                grid.Children.Add(deleteView, 2, 3, 0, 4);

                cell.View = grid;
                return cell;
            }

            /// <summary>
            /// Scans parentValues in order and skips entries that are not BindableObjects or that
            /// have no name scope. It returns the first element found under name, or null when no
            /// scope holds it.
            /// </summary>
            object FindReference(string name)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is BindableObject bindable)
                    {
                        var scope = NameScope.GetNameScope(bindable);
                        var found = scope?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }
                return null;
            }
        }
    }
}
