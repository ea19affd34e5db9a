/*
 * Builds the cell template that shows one access right per list row: a white, single-row grid of
 * six proportionally sized columns. The columns show the right's name, its lock name, the handle
 * index, the barrel description, the user's full name and the current key use count. Every binding
 * path is relative to the row's binding context. The grid style and the handle converter come from
 * FindResource, which checks page resources before application resources.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bLockManager.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccessRightsPage : ContentPage
    {
        private DataTemplate CreateAccessRightItemTemplate()
        {
            // The factory lambda runs for each cell the list creates, so every row gets its own
            // grid and labels, and the resources are looked up again each time.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Style = (Style)FindResource("GridMargin"),
                    BackgroundColor = Color.White,
                    RowSpacing = 0d,
                    ColumnSpacing = 1d
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Star widths of 3:3:1:3:3:1 split the width into 14 shares. On a 280-unit row,
                // ignoring the 1-unit column spacing, the name column gets 60 units and the handle
                // column 20.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var nameLabel = new Label();
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 0);
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                grid.Children.Add(nameLabel);

                var lockLabel = new Label();
                Grid.SetRow(lockLabel, 0);
                Grid.SetColumn(lockLabel, 1);
                lockLabel.SetBinding(Label.TextProperty, new Binding("LockBarrel.Lock.Name"));
                grid.Children.Add(lockLabel);

                var handleLabel = new Label();
                Grid.SetRow(handleLabel, 0);
                Grid.SetColumn(handleLabel, 2);
                // The handle column shows LockBarrel.Index after it passes through the
                // HandleIdConverter resource, not the raw number.
                handleLabel.SetBinding(Label.TextProperty, new Binding("LockBarrel.Index")
                {
                    Converter = (IValueConverter)FindResource("HandleIdConverter")
                });
                grid.Children.Add(handleLabel);

                var descriptionLabel = new Label();
                Grid.SetRow(descriptionLabel, 0);
                Grid.SetColumn(descriptionLabel, 3);
                descriptionLabel.SetBinding(Label.TextProperty, new Binding("LockBarrel.Description"));
                grid.Children.Add(descriptionLabel);

                var userLabel = new Label();
                Grid.SetRow(userLabel, 0);
                Grid.SetColumn(userLabel, 4);
                // First and last name are separate bound spans joined by a literal space span. An
                // empty first name still leaves a leading space before the last name.
                var userName = new FormattedString();
                var firstNameSpan = new Span();
                firstNameSpan.SetBinding(Span.TextProperty, new Binding("User.FirstName"));
                userName.Spans.Add(firstNameSpan);
                userName.Spans.Add(new Span { Text = " " });
                var lastNameSpan = new Span();
                lastNameSpan.SetBinding(Span.TextProperty, new Binding("User.LastName"));
                userName.Spans.Add(lastNameSpan);
                userLabel.FormattedText = userName;
                grid.Children.Add(userLabel);

                var keyUseCountLabel = new Label();
                Grid.SetRow(keyUseCountLabel, 0);
                Grid.SetColumn(keyUseCountLabel, 5);
                keyUseCountLabel.SetBinding(Label.TextProperty, new Binding("CurrentKeyUseCount"));
                grid.Children.Add(keyUseCountLabel);

                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// Resolves a resource by key, with the page dictionary taking precedence over the
        /// application dictionary. If neither dictionary has the key, it returns null.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            // Application.Current and its Resources are checked before lookup, so an absent
            // application or dictionary falls through to null.
            if (Application.Current != null && Application.Current.Resources != null
                && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
