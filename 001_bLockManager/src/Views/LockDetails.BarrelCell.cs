/*
 * Builds in code the barrel cell of the lock details page: a grid of three rows and two columns
 * with bold titles on the left and small bound values for Index, Description and CustomOpeningTime
 * on the right. A second method loads the page's XAML at runtime and then looks up the element
 * named "LockDetailsPage". Converters are looked up first in the page's resources and then in the
 * application's.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using bLockManager.ViewModels;

namespace bLockManager.Views
{
    public partial class LockDetails : ContentPage
    {
        private void __InitComponentRuntime()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(LockDetails));
            // The lookup must follow the load, because named elements exist only after the XAML is
            // loaded.
            LockDetailsPage = this.FindByName<ContentPage>("LockDetailsPage");
        }

        private ViewCell CreateBarrelCell()
        {
            var grid = new Grid
            {
                Margin = new Thickness(0, 5),
                RowSpacing = 0
            };
            // Three rows of fixed height 30, so the cell's grid is 90 units tall plus the 5-unit
            // top and bottom margins.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            // Two Star columns split the width equally between titles and values.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Read once and shared by the three value labels.
            var smallSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));

            var indexTitle = new Label
            {
                Text = "Index",
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetRow(indexTitle, 0);
            Grid.SetColumn(indexTitle, 0);
            grid.Children.Add(indexTitle);

            var indexValue = new Label
            {
                FontSize = smallSize,
                VerticalTextAlignment = TextAlignment.Center
            };
            // If "BarrelIndexConverter" is missing or is not a converter, the as-cast gives null
            // and the raw Index is bound without conversion.
            indexValue.SetBinding(Label.TextProperty,
                new Binding("Index", converter: FindResource("BarrelIndexConverter") as IValueConverter));
            Grid.SetRow(indexValue, 0);
            Grid.SetColumn(indexValue, 1);
            grid.Children.Add(indexValue);

            var descriptionTitle = new Label
            {
                Text = "Description",
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(descriptionTitle, 1);
            Grid.SetColumn(descriptionTitle, 0);
            grid.Children.Add(descriptionTitle);

            var descriptionValue = new Label
            {
                FontSize = smallSize,
                VerticalTextAlignment = TextAlignment.Center
            };
            descriptionValue.SetBinding(Label.TextProperty, new Binding("Description"));
            Grid.SetRow(descriptionValue, 1);
            Grid.SetColumn(descriptionValue, 1);
            grid.Children.Add(descriptionValue);

            var openingTimeTitle = new Label
            {
                Text = "Opening time",
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(openingTimeTitle, 2);
            Grid.SetColumn(openingTimeTitle, 0);
            grid.Children.Add(openingTimeTitle);

            var openingTimeValue = new Label
            {
                FontSize = smallSize,
                VerticalTextAlignment = TextAlignment.Center
            };
            openingTimeValue.SetBinding(Label.TextProperty, new Binding("CustomOpeningTime"));
            Grid.SetRow(openingTimeValue, 2);
            Grid.SetColumn(openingTimeValue, 1);
            grid.Children.Add(openingTimeValue);

            return new ViewCell { View = grid };
        }

        /// <summary>
        /// Returns the page resource if present, otherwise the application resource, otherwise
        /// null.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
