/*
 * Builds the per-row cell for the role list as a two-column grid, with a fixed shield icon on the
 * left and the item's bound Name and Description stacked on the right. The constructor in
 * RolesPage.xaml.cs assigns it to list.ItemTemplate.
 */
using Xamarin.Forms;

namespace bLockManager.Views
{
    public partial class RolesPage : ContentPage
    {
        private DataTemplate CreateRoleItemTemplate()
        {
            // The lambda runs once for each cell the list creates, so every row gets its own
            // controls, and their bindings resolve against that row's item.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Margin = new Thickness(0, 5),
                    RowSpacing = 0
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Column 0 is fixed at 50 units. After the icon's 15 left and 5 right margin, 30
                // units remain, and AspectFit scales the image into that width and its 40-unit
                // height without distortion.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var icon = new Image
                {
                    Margin = new Thickness(15, 5, 5, 5),
                    HeightRequest = 40,
                    Aspect = Aspect.AspectFit,
                    Source = "shield.png"
                };
                Grid.SetColumn(icon, 0);
                Grid.SetRow(icon, 0);
                Grid.SetRowSpan(icon, 3);
                grid.Children.Add(icon);

                var nameSpan = new Span();
                nameSpan.SetBinding(Span.TextProperty, "Name");
                var nameText = new FormattedString();
                nameText.Spans.Add(nameSpan);
                // A literal space span follows the bound name inside the same bold label.
                nameText.Spans.Add(new Span { Text = " " });
                var nameLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FormattedText = nameText
                };
                Grid.SetColumn(nameLabel, 1);
                Grid.SetRow(nameLabel, 0);
                grid.Children.Add(nameLabel);

                var descriptionSpan = new Span();
                descriptionSpan.SetBinding(Span.TextProperty, "Description");
                var descriptionText = new FormattedString();
                descriptionText.Spans.Add(descriptionSpan);
                var descriptionLabel = new Label
                {
                    FormattedText = descriptionText
                };
                Grid.SetColumn(descriptionLabel, 1);
                Grid.SetRow(descriptionLabel, 1);
                grid.Children.Add(descriptionLabel);

                return new ViewCell { View = grid };
            });
        }
    }
}
