/*
 * Builds a list cell in code: a white one-row grid that shows the bound item's Name and
 * Description side by side, with a style looked up by key.
 */
#pragma warning disable 1591
namespace bLockManager.Views {
    using Xamarin.Forms;
    
    
    public partial class RolesPage : global::Xamarin.Forms.ContentPage {
        object LoadDataTemplate() {
            var grid = new Grid {
                Style = FindStyle("GridMargin"),
                BackgroundColor = Color.White,
                RowSpacing = 0D,
                ColumnSpacing = 1D,
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Star weights 1 and 3 split the width one quarter to three quarters, so on a 401-unit
            // row with 1 unit of spacing, Name gets 100 and Description 300.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

            var nameLabel = new Label();
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 0);
            nameLabel.SetBinding(Label.TextProperty, "Name");
            grid.Children.Add(nameLabel);

            var descriptionLabel = new Label();
            Grid.SetRow(descriptionLabel, 0);
            Grid.SetColumn(descriptionLabel, 1);
            descriptionLabel.SetBinding(Label.TextProperty, "Description");
            grid.Children.Add(descriptionLabel);

            return new ViewCell { View = grid };
        }

        Style FindStyle(string key) {
            // Page resources are checked before application resources, so a page key shadows an
            // app key; a missing key returns null and leaves the grid unstyled.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (Style)value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return (Style)value;
            return null;
        }
    }
}
#pragma warning restore 1591
