/*
 * Builds the row templates for the user details page's lists as Xamarin.Forms ViewCells, each
 * bound to its row item's Name and optionally to its IsSelected. Three small factories fix a label
 * indent and a selectable flag and pass them to CreateListCell, which lays out a fixed-height
 * two-column grid. CreateNameCell uses its own wider-right layout. __InitComponentRuntime loads
 * the page's XAML markup into the instance.
 */
using bLockManager.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bLockManager.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserDetails : ContentPage
    {
        private void __InitComponentRuntime() {
            // Parses the XAML associated with the UserDetails type and applies it to this
            // instance, creating the page's elements at runtime.
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml<global::bLockManager.Views.UserDetails>(this, typeof(global::bLockManager.Views.UserDetails));
        }

        // Cell with the name in the wider right-hand column.
        private static ViewCell CreateNameCell()
        {
            var grid = new Grid
            {
                Margin = new Thickness(0, 0, 0, 0),
                RowSpacing = 0
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            // With a 1:3 star split, column 0 takes a quarter of the width and stays empty, so it
            // works as a left indent for the name.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

            var nameLabel = new Label
            {
                Margin = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center
            };
            // No source is given, so the path resolves against the row's BindingContext, which the
            // list sets to each item.
            nameLabel.SetBinding(Label.TextProperty, "Name");
            Grid.SetColumn(nameLabel, 1);
            Grid.SetRow(nameLabel, 0);
            grid.Children.Add(nameLabel);

            return new ViewCell { View = grid };
        }

        private static ViewCell CreateSelectableNameCell()
        {
            // Indent 20 here versus 10 in the indented variants, with the checkbox shown.
            return CreateListCell(20, true);
        }

        private static ViewCell CreateIndentedNameCell()
        {
            return CreateListCell(10, false);
        }

        private static ViewCell CreateIndentedSelectableNameCell()
        {
            return CreateListCell(10, true);
        }

        // Cell with the name on the left and, when selectable, a checkbox bound to IsSelected on the right.
        private static ViewCell CreateListCell(double labelIndent, bool selectable)
        {
            var grid = new Grid
            {
                Margin = new Thickness(0, 5),
                RowSpacing = 0
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            // A 5:1 star split gives the label five sixths of the row and the checkbox column one
            // sixth.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var nameLabel = new Label
            {
                Margin = new Thickness(labelIndent, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            Grid.SetColumn(nameLabel, 0);
            Grid.SetRow(nameLabel, 0);
            grid.Children.Add(nameLabel);

            // Without a checkbox, column 1 still takes its sixth, so names in either variant get
            // the same width.
            if (selectable)
            {
                var selectedCheckBox = new CheckBox
                {
                    Margin = new Thickness(0, 0, 20, 0),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.End,
                    Color = Color.Black
                };
                selectedCheckBox.SetBinding(CheckBox.IsCheckedProperty, "IsSelected");
                Grid.SetColumn(selectedCheckBox, 1);
                Grid.SetRow(selectedCheckBox, 0);
                grid.Children.Add(selectedCheckBox);
            }

            return new ViewCell { View = grid };
        }
    }
}
